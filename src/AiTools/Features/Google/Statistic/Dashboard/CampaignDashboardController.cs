/*
 * Exposes four HTTP GET actions that bind their input from the query string and pass it, with the
 * request's cancellation token, to the injected campaign dashboard service. Each action awaits the
 * service and turns its result into the response through ToActionResult, passing the controller
 * itself. The controller keeps no state beyond the service reference set once in the constructor.
 * Sorting and paging rules therefore live in the input models and the service, not here.
 */
using System.Threading;
using System.Threading.Tasks;
using EPiServer.ServiceLocation;
using Microsoft.AspNetCore.Mvc;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class CampaignDashboardController : AiToolsApiControllerBase
{
    private ICampaignDashboardService _campaignDashboardService;

    public CampaignDashboardController(ICampaignDashboardService campaignDashboardService)
    {
        _campaignDashboardService = campaignDashboardService;
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetCampaignOverviewResponse>> GetCampaignOverview(
        [FromQuery]
        GetCampaignOverviewInput input,
        CancellationToken cancellationToken)
    {
        return (await _campaignDashboardService.GetCampaignOverviewAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetCampaignSessionsTrendResponse>> GetCampaignSessionsTrend(
        [FromQuery]
        GetCampaignSessionsTrendInput input,
        CancellationToken cancellationToken)
    {
        return (await _campaignDashboardService.GetCampaignSessionsTrendAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetCampaignPerformanceResponse>> GetCampaignPerformance(
        [FromQuery]
        GetCampaignPerformanceInput input,
        CancellationToken cancellationToken)
    {
        return (await _campaignDashboardService.GetCampaignPerformanceAsync(input, cancellationToken)).ToActionResult(this);
    }

    /// <summary>
    /// Uses the same input and response types as GetCampaignPerformance, so the same sort fields
    /// and paging apply; only the service method called differs.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetCampaignPerformanceResponse>> GetUtmCampaignPerformance(
        [FromQuery]
        GetCampaignPerformanceInput input,
        CancellationToken cancellationToken)
    {
        return (await _campaignDashboardService.GetUtmCampaignPerformanceAsync(input, cancellationToken)).ToActionResult(this);
    }
}
