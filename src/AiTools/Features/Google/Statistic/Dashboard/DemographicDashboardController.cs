/*
 * Exposes four GET endpoints for demographic overview, trend, distribution and performance. Each
 * action binds its input from the query string and passes it, with the request's cancellation
 * token, to IDemographicDashboardService. It then turns the service result into an HTTP response
 * through ToActionResult(this). The controller keeps no logic or state beyond the injected
 * service, so any change to how data is shaped belongs in the service.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicDashboardController : AiToolsApiControllerBase
{
    /// <summary>
    /// Set once in the constructor and shared by all four actions.
    /// </summary>
    private IDemographicDashboardService _demographicDashboardService;

    public DemographicDashboardController(IDemographicDashboardService demographicDashboardService)
    {
        _demographicDashboardService = demographicDashboardService;
    }
    
    /// <summary>
    /// The trend, distribution and performance inputs carry Range limits and Validate methods that
    /// reject unsupported dimensions. The overview input has neither.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetDemographicOverviewResponse>> GetDemographicOverview([FromQuery] GetDemographicOverviewInput input, CancellationToken cancellationToken)
    {
        // Passing cancellationToken ties the service call to the lifetime of the request.
        var result = await _demographicDashboardService.GetDemographicOverviewAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetDemographicTrendResponse>> GetDemographicTrend([FromQuery] GetDemographicTrendInput input, CancellationToken cancellationToken)
    {
        var result = await _demographicDashboardService.GetDemographicTrendAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetDemographicDistributionResponse>> GetDemographicDistribution([FromQuery] GetDemographicDistributionInput input, CancellationToken cancellationToken)
    {
        var result = await _demographicDashboardService.GetDemographicDistributionAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetDemographicPerformanceResponse>> GetDemographicPerformance([FromQuery] GetDemographicPerformanceInput input, CancellationToken cancellationToken)
    {
        var result = await _demographicDashboardService.GetDemographicPerformanceAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }
}
