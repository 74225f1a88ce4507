/*
 * Serves the list of AI instruction names to the editor API: List asks the injected service for a
 * ready response and hands it, with this controller, to ToActionResult.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Instructions;

public class AiInstructionController : AiToolsApiControllerBase
{
    private readonly IAiInstructionService _service;

    public AiInstructionController(IAiInstructionService service)
    {
        _service = service;
    }

    public ActionResult<ListAiInstructionResponse> List()
    {
        var response = _service.List();
        return response.ToActionResult(this);
    }
}
