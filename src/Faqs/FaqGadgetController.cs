/*
 * Exposes five JSON POST actions for the FAQ panel, and each one hands its body to the injected
 * IFaqGadgetService and turns the service result into an HTTP result with ToActionResult. The
 * controller holds no state and does no checks of its own, so any validation, permission check or
 * AI call happens in the service. Generate, Translate and Regenerate pass the request's
 * CancellationToken on to the service, while Load and SaveDraft do not.
 */
using System.ComponentModel.DataAnnotations;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Faqs;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Faqs;

[Consumes("application/json")]
public class FaqGadgetController : AiApiControllerBase
{
    private readonly IFaqGadgetService _service;

    public FaqGadgetController(IFaqGadgetService service) => _service = service;

    [HttpPost]
    public async Task<ActionResult<FaqGadgetResponse>> Load([FromBody] FaqGadgetLoadInput input)
    {
        var response = await _service.LoadAsync(input);
        // ToActionResult gets the controller itself, so every action builds its HTTP result the
        // same way from the service's FaqGadgetResponse.
        return response.ToActionResult(this);
    }

    [HttpPost]
    public async Task<ActionResult<FaqGadgetResponse>> Generate([FromBody] FaqGadgetGenerateInput input, CancellationToken cancellationToken)
    {
        var response = await _service.GenerateAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPost]
    public async Task<ActionResult<FaqGadgetResponse>> Translate([FromBody] FaqGadgetTranslateInput input, CancellationToken cancellationToken)
    {
        var response = await _service.TranslateAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPost]
    public async Task<ActionResult<FaqGadgetResponse>> Regenerate([FromBody] FaqGadgetRegenerateInput input, CancellationToken cancellationToken)
    {
        var response = await _service.RegenerateAsync(input, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpPost]
    public async Task<ActionResult<FaqGadgetResponse>> SaveDraft([FromBody] FaqGadgetSaveDraftInput input)
    {
        // No CancellationToken is passed here, so aborting the request does not stop a save that
        // is already running.
        var response = await _service.SaveDraftAsync(input);
        return response.ToActionResult(this);
    }
}
