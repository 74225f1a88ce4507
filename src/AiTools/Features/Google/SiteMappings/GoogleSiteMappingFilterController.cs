/*
 * Returns the site list for the mapping filter by delegating to the filter service and converting
 * its response with ToActionResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

public class GoogleSiteMappingFilterController : AiToolsApiControllerBase
{
    private ISiteMappingFilterService _service;

    public GoogleSiteMappingFilterController(ISiteMappingFilterService service)
    {
        _service = service;
    }

    /// <summary>
    /// Unlike the mapping admin actions, this one has no input-validation attribute and runs under
    /// the non-admin API base.
    /// </summary>
    [HttpGet]
    [AiToolsHandleException]
    public async Task<ActionResult<ListSitesResponse>> List(CancellationToken cancellationToken)
    {
        return (await _service.ListSitesAsync(cancellationToken)).ToActionResult(this);
    }
}
