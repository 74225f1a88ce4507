/*
 * Exposes six read-only GET endpoints. Each one binds a query-string input object and passes it,
 * with the request's cancellation token, to the injected technology dashboard service. It then
 * hands the service's output to ToActionResult along with this controller. Three endpoints return
 * overview shapes for devices, browsers and the top screen resolution. The other three share one
 * paged performance response type and differ only in their input type and service method. The
 * controller keeps no state beyond the service reference.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TechnologyDashboardController : AiToolsApiControllerBase
{
    /// <summary>
    /// The only dependency. Every action delegates to it, so all querying and result shaping sits
    /// behind this interface and not in the controller.
    /// </summary>
    private readonly ITechnologyDashboardService _technologyDashboardService;

    public TechnologyDashboardController(ITechnologyDashboardService technologyDashboardService)
    {
        _technologyDashboardService = technologyDashboardService;
    }

    /// <summary>
    /// The action body does no checks of its own. The bound input reaches the service unchanged, so
    /// any rejection of bad input has to happen before the body runs.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTechnologyDeviceOverviewResponse>> GetTechnologyDeviceOverview(
        [FromQuery] GetTechnologyDeviceOverviewInput input,
        CancellationToken cancellationToken)
    {
        return (await _technologyDashboardService.GetTechnologyDeviceOverviewAsync(input, cancellationToken))
            .ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTechnologyBrowserOverviewResponse>> GetTechnologyBrowserOverview(
        [FromQuery] GetTechnologyBrowserOverviewInput input,
        CancellationToken cancellationToken)
    {
        return (await _technologyDashboardService.GetTechnologyBrowserOverviewAsync(
                input,
                cancellationToken))
            .ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTopScreenResolutionResponse>> GetTopScreenResolution(
        [FromQuery] GetTopScreenResolutionInput input,
        CancellationToken cancellationToken)
    {
        return (await _technologyDashboardService.GetTopScreenResolutionAsync(input, cancellationToken))
            .ToActionResult(this);
    }

    /// <summary>
    /// GetTopBrowsers, GetOperatingSystems and GetScreenResolutions all return
    /// GetTechnologyPerformanceResponse. The input subclass bound here is what decides which
    /// dimension name SortBy may use.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTechnologyPerformanceResponse>> GetTopBrowsers(
        [FromQuery] GetTopBrowsersInput input,
        CancellationToken cancellationToken)
    {
        // The cancellation token is forwarded so the service can observe an aborted request.
        var output = await _technologyDashboardService.GetTopBrowsersAsync(input, cancellationToken);
        return output.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTechnologyPerformanceResponse>> GetOperatingSystems(
        [FromQuery] GetOperatingSystemsInput input,
        CancellationToken cancellationToken)
    {
        var output = await _technologyDashboardService.GetOperatingSystemsAsync(input, cancellationToken);
        return output.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTechnologyPerformanceResponse>> GetScreenResolutions(
        [FromQuery] GetScreenResolutionsInput input,
        CancellationToken cancellationToken)
    {
        var output = await _technologyDashboardService.GetScreenResolutionsAsync(input, cancellationToken);
        return output.ToActionResult(this);
    }
}
