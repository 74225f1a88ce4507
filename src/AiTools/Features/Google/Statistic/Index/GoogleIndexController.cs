/*
 * Serves one GET endpoint that binds a site-mapping query from the URL, applies the
 * AiToolsValidateInput filter and returns the index summary produced by the injected
 * IGoogleIndexService.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Index;

public class GoogleIndexController(
    IGoogleIndexService service
) : AiToolsApiControllerBase
{
    /// <summary>
    /// Get an AI-friendly overview of Google Index approval and ownership statuses for a site mapping.
    /// Use this endpoint when you need counts grouped by approval status and current owner status.
    /// This endpoint does require Site Mapping
    /// </summary>
    /// <param name="input">Overview filters and paging</param>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GoogleIndexOverviewResponse>> Overview([FromQuery] GoogleIndexOverviewInput input)
    {
        // OverviewAsync returns GoogleIndexOverviewResponse, which derives from
        // ResultDataResponse<GoogleIndexSummary>, so it fits this variable; no cancellation token
        // is passed, so the service gets its default.
        ResultDataResponse<GoogleIndexSummary> result = await service.OverviewAsync(input);
        return result.ToActionResult(this);
    }
}
