/*
 * Exposes the traffic acquisition dashboard reports as HTTP GET actions. Each action binds its
 * input from the query string, passes through the AiToolsValidateInput filter, hands the input and
 * the request's cancellation token to the matching ITrafficAcquisitionDashboardService method, and
 * turns the returned result into an ActionResult with ToActionResult. The controller holds no
 * state besides the injected service, so all report logic lives behind that interface.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class TrafficAcquisitionDashboardController : AiToolsApiControllerBase
{
    /// <summary>
    /// Set once in the constructor and shared by every action; it is the controller's only
    /// dependency.
    /// </summary>
    private ITrafficAcquisitionDashboardService _trafficAcquisitionDashboardService;
    
    public TrafficAcquisitionDashboardController(
        ITrafficAcquisitionDashboardService trafficAcquisitionDashboardService)
    {
        _trafficAcquisitionDashboardService = trafficAcquisitionDashboardService;
    }
    
    /// <summary>
    /// [FromQuery] binds the whole input object from query parameters. MVC binds the
    /// CancellationToken to the request's abort token, and it is passed on so the service can stop
    /// when the client disconnects.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionOverviewResponse>> GetTrafficAcquisitionOverview(
        [FromQuery] GetTrafficAcquisitionOverviewInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionOverviewAsync(
            input
            , cancellationToken);
        
        // ToActionResult receives this controller, so the result is shaped into a response in the
        // controller's context; every action ends this same way.
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Hourly distribution endpoint: a Metric outside the allowed list is reported by the input's
    /// Validate method during model validation.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficTimeDistributionResponse>> GetTrafficTimeDistribution(
        [FromQuery] GetTrafficTimeDistributionInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficTimeDistributionAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }

    /// <summary>
    /// Channel trend endpoint: both the Limit range and the Metric check apply to its input.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionChannelTrendResponse>> GetTrafficAcquisitionChannelTrend(
        [FromQuery] GetTrafficAcquisitionChannelTrendInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionChannelTrendAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Source/medium trend endpoint: its input adds the optional ChannelGroup filter to the channel
    /// trend's parameters.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionSourceMediumTrendResponse>> GetTrafficAcquisitionSourceMediumTrend(
        [FromQuery] GetTrafficAcquisitionSourceMediumTrendInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionSourceMediumTrendAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Paged channel table: page and sort values arrive through the GoogleAnalyticsPagedInput
    /// members in the same query string.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionChannelPerformanceResponse>> GetTrafficAcquisitionChannelPerformance(
        [FromQuery] GetTrafficAcquisitionChannelPerformanceInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionChannelPerformanceAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Paged source/medium table: the same paging and sort binding as the channel table, plus
    /// ChannelGroup.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionSourceMediumPerformanceResponse>> GetTrafficAcquisitionSourceMediumPerformance(
        [FromQuery] GetTrafficAcquisitionSourceMediumPerformanceInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionSourceMediumPerformanceAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Source/medium share endpoint: its Limit defaults to 6 when the query omits it.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionSourceMediumDistributionResponse>> GetTrafficAcquisitionSourceMediumDistribution(
        [FromQuery] GetTrafficAcquisitionSourceMediumDistributionInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionSourceMediumDistributionAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Channel share endpoint: it takes a period and a limit only.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionChannelDistributionResponse>> GetTrafficAcquisitionChannelDistribution(
        [FromQuery] GetTrafficAcquisitionChannelDistributionInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionChannelDistributionAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Top referrers endpoint: only the Range attribute constrains its input.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionTopReferrersResponse>> GetTrafficAcquisitionTopReferrers(
        [FromQuery] GetTrafficAcquisitionTopReferrersInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionTopReferrersAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
    
    /// <summary>
    /// Top search engines endpoint: it takes the same input shape as top referrers.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficAcquisitionTopSearchEnginesResponse>> GetTrafficAcquisitionTopSearchEngines(
        [FromQuery] GetTrafficAcquisitionTopSearchEnginesInput input,
        CancellationToken cancellationToken)
    {
        var result = await _trafficAcquisitionDashboardService.GetTrafficAcquisitionTopSearchEnginesAsync(
            input
            , cancellationToken);
        
        return result.ToActionResult(this);
    }
}
