/*
 * Exposes six HTTP GET actions for the social traffic dashboard. Each one binds its own input type
 * from the query string and passes it, with the request's cancellation token, to the injected
 * ISocialDashboardService. It then turns the service result into an action result through
 * ResponseExtensions.ToActionResult. The controller holds no state beyond the service reference,
 * so the actions are independent and can be called in any order.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class SocialDashboardController : AiToolsApiControllerBase
{
    /// <summary>
    /// Set once by the constructor through dependency injection and only read afterwards; each
    /// action makes exactly one call on it.
    /// </summary>
    private readonly ISocialDashboardService _socialDashboardService;

    public SocialDashboardController(ISocialDashboardService socialDashboardService)
    {
        _socialDashboardService = socialDashboardService;
    }

    /// <summary>
    /// ASP.NET Core binds the CancellationToken to the request's abort signal, so a client
    /// disconnect reaches the service call. Every action below has this same shape; only the input,
    /// service method and response type differ.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetSocialTrafficResponse>> GetSocialTrafficOverview(
        [FromQuery] GetSocialTrafficInput input, CancellationToken cancellationToken)
    {
        var serviceResult = await _socialDashboardService.GetSocialTrafficOverviewAsync(input, cancellationToken);
        // Every action uses this one conversion, so how service outcomes map to HTTP results is
        // changed in a single place.
        return ResponseExtensions.ToActionResult(serviceResult, this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetSocialTrafficTrendResponse>> GetSocialTrafficTrend(
        [FromQuery] GetSocialTrafficTrendInput input, CancellationToken cancellationToken)
    {
        var serviceResult = await _socialDashboardService.GetSocialTrafficTrendAsync(input, cancellationToken);
        return ResponseExtensions.ToActionResult(serviceResult, this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetSocialTrafficByNetworkResponse>> GetSocialTrafficByNetwork(
        [FromQuery] GetSocialTrafficByNetworkInput input, CancellationToken cancellationToken)
    {
        var serviceResult = await _socialDashboardService.GetSocialTrafficByNetworkAsync(input, cancellationToken);
        return ResponseExtensions.ToActionResult(serviceResult, this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTopSocialCampaignsResponse>> GetTopSocialCampaigns(
        [FromQuery] GetTopSocialCampaignsInput input, CancellationToken cancellationToken)
    {
        var serviceResult = await _socialDashboardService.GetTopSocialCampaignsAsync(input, cancellationToken);
        return ResponseExtensions.ToActionResult(serviceResult, this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTopSocialLandingPagesResponse>> GetTopSocialLandingPages(
        [FromQuery] GetTopSocialLandingPagesInput input, CancellationToken cancellationToken)
    {
        var serviceResult = await _socialDashboardService.GetTopSocialLandingPagesAsync(input, cancellationToken);
        return ResponseExtensions.ToActionResult(serviceResult, this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetSocialTrafficByDeviceResponse>> GetSocialTrafficByDevice(
        [FromQuery] GetSocialTrafficByDeviceInput input, CancellationToken cancellationToken)
    {
        // There is no try or catch here, so an exception from the service leaves the action
        // unchanged, as in the other actions.
        var serviceResult = await _socialDashboardService.GetSocialTrafficByDeviceAsync(input, cancellationToken);
        return ResponseExtensions.ToActionResult(serviceResult, this);
    }
}
