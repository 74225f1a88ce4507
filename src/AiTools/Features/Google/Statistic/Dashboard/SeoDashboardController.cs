/*
 * Serves six GET endpoints for the SEO dashboard. Each endpoint binds its input from the query
 * string and passes it, with the request's cancellation token, to one of three injected services.
 * First-user and traffic sources go to the dashboard service, page statistics and trending pages
 * to the page service, and keyword positions and trending keywords to the keyword service. No
 * action inspects or reshapes the service result. Each hands the result to ToActionResult with the
 * controller, so turning a result into an HTTP response happens in one place.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Primary-constructor parameters are copied into readonly fields, so the actions read each service
/// through a named field that is never reassigned.
/// </summary>
public class SeoDashboardController(
    ISeoDashboardPageService pageService,
    ISeoDashboardKeywordService keywordService,
    ISeoDashboardService seoDashboardService)
    : AiToolsApiControllerBase
{
    private readonly ISeoDashboardPageService _pageService = pageService;
    private readonly ISeoDashboardKeywordService _keywordService = keywordService;
    private readonly ISeoDashboardService _seoDashboardService = seoDashboardService;

    /// <summary>
    /// Every action has the same shape: await one service call, then convert its result. The
    /// forwarded token lets the service see that the client has aborted the request.
    /// </summary>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetFirstUserSourcesResponse>> GetFirstUserSources(
        [FromQuery] GetFirstUserSourcesInput input, CancellationToken cancellationToken)
    {
        // Google Analytics results come in their own envelope type, separate from the page and
        // keyword results. Both envelopes expose ToActionResult taking the controller.
        GoogleAnalyticsResultDataResponse<FirstUserSourcesModel> model = await _seoDashboardService.GetFirstUserSourcesAsync(input, cancellationToken);
        return model.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrafficSourcesResponse>> GetTrafficSources(
        [FromQuery] GetTrafficSourcesInput input, CancellationToken cancellationToken)
    {
        GoogleAnalyticsResultDataResponse<TrafficSourcesModel> model = await _seoDashboardService.GetTrafficSourcesAsync(input, cancellationToken);
        return model.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetDashboardPageStatisticResponse>> GetPageStatistics([FromQuery] GetDashboardPageStatisticInput input, CancellationToken cancellationToken)
    {
        // Page and keyword services return the general ResultDataResponse envelope rather than the
        // Google Analytics one.
        ResultDataResponse<DashboardPageStatisticModel> model = await _pageService.GetPageStatisticsAsync(input, cancellationToken);
        return model.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetKeywordPositionsResponse>> GetKeywordPositions(
        [FromQuery] GetKeywordPositionsInput input, CancellationToken cancellationToken)
    {
        ResultDataResponse<KeywordPositionsModel> model = await _keywordService.GetKeywordPositionsAsync(input, cancellationToken);
        return model.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTopTrendingPagesResponse>> GetTopTrendingPages([FromQuery] GetTopTrendingPagesInput input, CancellationToken cancellationToken)
    {
        ResultDataResponse<TopTrendingPages> result = await _pageService.GetTopTrendingPagesAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetTrendingKeywordsResponse>> GetTopTrendingKeywords(
        [FromQuery] GetTrendingKeywordsInput input, CancellationToken cancellationToken)
    {
        // The result type is inferred from the keyword service and converted the same way as in
        // the other actions.
        var result = await _keywordService.GetTopTrendingKeywordsAsync(input, cancellationToken);
        return result.ToActionResult(this);
    }
}
