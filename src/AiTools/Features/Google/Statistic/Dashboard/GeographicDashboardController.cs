/*
 * Serves six read-only GET actions for geographic visitor statistics. Each action binds its input
 * from the query string and passes it, with the request's cancellation token, to the injected
 * IGeographicDashboardService. It then turns the returned result into an HTTP response with
 * ToActionResult(this). The actions hold no logic of their own and share no state beyond the
 * service reference, so input rules live in the input types and data rules live in the service.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GeographicDashboardController : AiToolsApiControllerBase
{
    /// <summary>
    /// Set once by the constructor from dependency injection and only read afterwards; each action
    /// makes exactly one call on it.
    /// </summary>
    private readonly IGeographicDashboardService     _geographicDashboardService;

    public GeographicDashboardController(IGeographicDashboardService geographicDashboardService)
    {
        _geographicDashboardService = geographicDashboardService;
    }

    /// <summary>
    /// Every action pairs AiToolsValidateInput with [FromQuery] binding, and the input classes it
    /// receives define their own Validate rules for levels, metrics and paths.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetGeographicCoverageResponse>> GetGeographicCoverage([FromQuery] GetGeographicCoverageInput input, CancellationToken cancellationToken)
    {
        // A CancellationToken action parameter is bound by ASP.NET Core to the request-aborted
        // token, and it is handed on so the service call can observe a client disconnect.
        var result = await _geographicDashboardService.GetGeographicCoverageAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetGeographicDistributionResponse>> GetGeographicDistribution([FromQuery] GetGeographicDistributionInput input, CancellationToken cancellationToken)
    {
        var result = await _geographicDashboardService.GetGeographicDistributionAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    /// <summary>
    /// The only paged action: its input adds SiteMappingId, sorting and paging on top of the level
    /// and optional parent scope.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetGeographicLocationPerformanceResponse>> GetGeographicLocationPerformance([FromQuery] GetGeographicLocationPerformanceInput input, CancellationToken cancellationToken)
    {
        var result = await _geographicDashboardService.GetGeographicLocationPerformanceAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    /// <summary>
    /// This action and the next two take inputs derived from GetGeographicLocationScopedInput, so
    /// one LocationScope of level, value and optional path selects the location for overview,
    /// acquisition mix and device data alike.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetGeographicLocationDetailOverviewResponse>> GetGeographicLocationDetailOverview([FromQuery] GetGeographicLocationDetailOverviewInput input, CancellationToken cancellationToken)
    {
        var result = await _geographicDashboardService.GetGeographicLocationDetailOverviewAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetGeographicLocationAcquisitionMixResponse>> GetGeographicLocationAcquisitionMix([FromQuery] GetGeographicLocationAcquisitionMixInput input, CancellationToken cancellationToken)
    {
        var result = await _geographicDashboardService.GetGeographicLocationAcquisitionMixAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetGeographicLocationDevicePerformanceResponse>> GetGeographicLocationDevicePerformance([FromQuery] GetGeographicLocationDevicePerformanceInput input, CancellationToken cancellationToken)
    {
        var result = await _geographicDashboardService.GetGeographicLocationDevicePerformanceAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }
}
