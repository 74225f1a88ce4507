/*
 * HTTP surface of the additional AI contexts: list (optionally by instruction), get, create, update
 * and delete, each passed straight to IAdditionalContextService.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.AdditionalContexts;

public class AdditionalContextController(IAdditionalContextService service) : AiToolsApiControllerBase
{
    /// <summary>
    /// A null or empty aiInstruction returns every context. Otherwise only contexts whose
    /// instruction list holds it are returned, compared case-insensitively.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<ListAdditionalContextResponse>> List(string? aiInstruction)
        => (await service.ListAsync(aiInstruction)).ToActionResult(this);

    [HttpGet("{id}")]
    public async Task<ActionResult<GetAdditionalContextResponse>> Get(Guid id)
        => (await service.GetAsync(id)).ToActionResult(this);

    /// <summary>
    /// Create and Update run AiToolsValidateInput before the service, so the Required Name and
    /// Content are checked there. A name already in use comes back from the service as a
    /// ValidationException.
    /// </summary>
    [HttpPost]
    [AiToolsValidateInput]
    public async Task<ActionResult<CreateAdditionalContextResponse>> Create([FromBody] CreateAdditionalContextRequest request)
        => (await service.CreateAsync(request)).ToActionResult(this);

    [HttpPut("{id}")]
    [AiToolsValidateInput]
    public async Task<ActionResult<UpdateAdditionalContextResponse>> Update(Guid id, [FromBody] UpdateAdditionalContextRequest request)
    {
        // The route id overwrites the request's Id. The body cannot carry an Id because the
        // property is JsonIgnore, so an update always targets the id in the URL.
        request.Id = id;
        return (await service.UpdateAsync(request)).ToActionResult(this);
    }

    [HttpDelete("{id}")]
    public async Task<ActionResult<DeleteAdditionalContextResponse>> Delete(Guid id)
        => (await service.DeleteAsync(id)).ToActionResult(this);
}
