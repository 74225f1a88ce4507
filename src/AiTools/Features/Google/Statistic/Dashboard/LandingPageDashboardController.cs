/*
 * Serves the landing page dashboard through four read-only GET actions. Each action binds its
 * input from the query string and passes it, with the request's cancellation token, to the
 * injected dashboard service. No action keeps state or branches: each one awaits a single service
 * call and turns the response into an HTTP result through ToActionResult(this). Every action is
 * also marked with the AiToolsValidateInput filter attribute.
 */
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Globalization;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
/// <summary>
/// The service arrives through the primary constructor and is the only dependency the four actions
/// share.
/// </summary>
public class LandingPageDashboardController(ILandingPageDashboardService landingPageDashboardService) : AiToolsApiControllerBase
{
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetLandingPageOverviewResponse>> GetLandingPageOverview(
        [FromQuery] GetLandingPageOverviewInput input,
        CancellationToken cancellationToken)
    {
        return (await landingPageDashboardService.GetLandingPageOverviewAsync(input, cancellationToken)).ToActionResult(this);
    }
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetLandingPagePerformanceResponse>> GetLandingPagePerformance(
        [FromQuery] GetLandingPagePerformanceInput input,
        CancellationToken cancellationToken)
    {
        return (await landingPageDashboardService.GetLandingPagePerformanceAsync(input, cancellationToken)).ToActionResult(this);
    }
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetLandingPageTrendResponse>> GetLandingPageTrend(
        [FromQuery] GetLandingPageTrendInput input,
        CancellationToken cancellationToken)
    {
        return (await landingPageDashboardService.GetLandingPageTrendAsync(input, cancellationToken)).ToActionResult(this);
    }
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetLandingPageDistributionResponse>> GetLandingPageDistribution(
        [FromQuery] GetLandingPageDistributionInput input,
        CancellationToken cancellationToken)
    {
        return (await landingPageDashboardService.GetLandingPageDistributionAsync(input, cancellationToken)).ToActionResult(this);
    }
}
