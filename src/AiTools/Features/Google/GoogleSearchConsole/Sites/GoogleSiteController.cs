/*
 * Exposes a GET endpoint that lists the Search Console sites available to the current user. It
 * hands the request's cancellation token to the site service and turns the service's response into
 * an action result.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;

public class GoogleSiteController : AiToolsApiControllerBase
{
    private readonly IGoogleSiteService _service;

    public GoogleSiteController(IGoogleSiteService service)
    {
        _service = service;
    }

    [HttpGet]
    [AiToolsHandleException]
    public async Task<ActionResult<ListGoogleSitesResponse>> List(CancellationToken cancellationToken)
    {
        // The request carries no user id; the service reads it from the current principal.
        var response = await _service.ListSitesAsync(cancellationToken);
        return response.ToActionResult(this);
    }
}
