/*
 * Serves the per-page GA4 panel over HTTP GET: page title, status, audience, content overview,
 * events, links, downloads and live data. Every action follows one path. MVC binds the query
 * string into an input object, and the action awaits the matching IPageGa4InsightsService method
 * with the request's cancellation token. ToActionResult(this) then turns the service result into
 * the declared ActionResult type. The controller keeps no state and adds no logic of its own, so
 * changes to data or rules belong in the service or the input types. HandleException covers the
 * whole class, and AiToolsValidateInput is on every action.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

[HandleException]
public class PageGa4InsightsController(IPageGa4InsightsService service) : AiApiControllerBase
{
    /// <summary>
    /// Takes GetPageGa4PageTitleInput. As in every action here, the cancellation token flows
    /// straight into the service call, so an aborted request can stop the work.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4PageTitleResponse>> GetPageTitle(
        [FromQuery] GetPageGa4PageTitleInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetPageTitleAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4StatusResponse>> GetStatus(
        [FromQuery] GetPageGa4StatusInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetStatusAsync(input, cancellationToken)).ToActionResult(this);
    }

    /// <summary>
    /// The input derives from GetPageGa4Input, so its Validate method rejects a blank ContentId or
    /// Language. Period is not checked there and passes through as bound.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageAudienceOverviewResponse>> GetAudienceOverview(
        [FromQuery] GetPageAudienceOverviewInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetAudienceOverviewAsync(input, cancellationToken)).ToActionResult(this);
    }

    /// <summary>
    /// The input's Validate adds two rules on top of the page fields. Dimension must appear in the
    /// audience breakdown list, compared case-sensitively, and SortBy must be activeUsers or value
    /// in any case. Its Range attribute bounds Limit to 1–100, with a default of 5.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageAudienceBreakdownResponse>> GetAudienceBreakdown(
        [FromQuery] GetPageAudienceBreakdownInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetAudienceBreakdownAsync(input, cancellationToken)).ToActionResult(this);
    }

    /// <summary>
    /// GetPageGa4ContentOverviewInput is an empty subtype of GetPageGa4Input, so the same
    /// ContentId, Language and Period rules apply as for the audience overview.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4ContentOverviewResponse>> GetContentOverview(
        [FromQuery] GetPageGa4ContentOverviewInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetContentOverviewAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4ContentEventsResponse>> GetContentEvents(
        [FromQuery] GetPageContentEventsInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetContentEventsAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4ContentLinksResponse>> GetContentLinks(
        [FromQuery] GetPageContentLinksInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetContentLinksAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4ContentDownloadsResponse>> GetContentDownloads(
        [FromQuery] GetPageContentDownloadsInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetContentDownloadsAsync(input, cancellationToken)).ToActionResult(this);
    }

    /// <summary>
    /// Live overview and live trend bind the same GetPageGa4LiveInput, so one query string can
    /// drive both calls.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4LiveOverviewResponse>> GetLiveOverview(
        [FromQuery] GetPageGa4LiveInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetLiveOverviewAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4LiveTrendResponse>> GetLiveTrend(
        [FromQuery] GetPageGa4LiveInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetLiveTrendAsync(input, cancellationToken)).ToActionResult(this);
    }

    /// <summary>
    /// Live breakdown takes its own input type, separate from the one shared by overview and trend.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetPageGa4LiveBreakdownResponse>> GetLiveBreakdown(
        [FromQuery] GetPageGa4LiveBreakdownInput input,
        CancellationToken cancellationToken)
    {
        return (await service.GetLiveBreakdownAsync(input, cancellationToken)).ToActionResult(this);
    }
}
