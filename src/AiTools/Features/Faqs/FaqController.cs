/*
 * Exposes the FAQ editing endpoints. Each action passes its bound input to IFaqService and turns
 * the service's response into an HTTP result through ToActionResult. Actions that target one FAQ
 * copy the route GUID into the input, because the input's Id is marked JsonIgnore and cannot come
 * from the body. The request's cancellation token goes to every service call, so an aborted
 * request can stop the work. No state is kept beyond the injected service.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;

public class FaqController(IFaqService service) : AiToolsApiControllerBase
{
    private readonly IFaqService _service = service;

    [HttpPost]
    public async Task<ActionResult<SuggestFaqResponse>> Suggest([FromBody] SuggestFaqsInput input, CancellationToken cancellationToken)
    {
        SuggestFaqsResponse response = await _service.SuggestFaqsAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    /// <summary>
    /// The guid route constraint means a non-GUID id never matches this action.
    /// </summary>
    [HttpPost("{id:guid}")]
    public async Task<ActionResult<SuggestFaqResponse>> SuggestSingle(Guid id, [FromBody] SuggestFaqInput input, CancellationToken cancellationToken)
    {
        // Sets Id before the service call, so the route value is its only source.
        input.Id = id;
        SuggestFaqResponse response = await _service.SuggestFaqAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPost]
    public async Task<ActionResult<CreateFaqResponse>> Create([FromBody] CreateFaqInput input, CancellationToken cancellationToken)
    {
        CreateFaqResponse response = await _service.CreateAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPut("{id:guid}")]
    public async Task<ActionResult<UpdateFaqResponse>> Update(Guid id, [FromBody] UpdateFaqInput input, CancellationToken cancellationToken)
    {
        input.Id = id;
        UpdateFaqResponse response = await _service.UpdateAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPut("{id:guid}")]
    public async Task<ActionResult<LockFaqResponse>> Lock(Guid id, [FromBody] LockFaqInput input, CancellationToken cancellationToken)
    {
        input.Id = id;
        LockFaqResponse response = await _service.LockAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    /// <summary>
    /// No route id here; the FAQs affected and their order come entirely from OrderedIds in the
    /// body.
    /// </summary>
    [HttpPut]
    public async Task<ActionResult<ReorderFaqResponse>> Reorder([FromBody] ReorderFaqInput input, CancellationToken cancellationToken)
    {
        ReorderFaqResponse response = await _service.ReorderAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPost("{id:guid}")]
    public async Task<ActionResult<HandleFaqDeletionResponse>> HandleDeletion(Guid id, [FromBody] HandleFaqDeletionInput input, CancellationToken cancellationToken)
    {
        input.Id = id;
        HandleFaqDeletionResponse response = await _service.HandleDeletionAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPost("{id:guid}")]
    public async Task<ActionResult<RestoreFaqResponse>> Restore(Guid id, [FromBody] RestoreFaqInput input, CancellationToken cancellationToken)
    {
        input.Id = id;
        RestoreFaqResponse response = await _service.RestoreAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    /// <summary>
    /// Both content issue ids for a translation come from the body; no route value is used.
    /// </summary>
    [HttpPost]
    public async Task<ActionResult<TranslateFaqsResponse>> Translate([FromBody] TranslateFaqsInput input, CancellationToken cancellationToken)
    {
        TranslateFaqsResponse response = await _service.TranslateFaqsAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }
}
