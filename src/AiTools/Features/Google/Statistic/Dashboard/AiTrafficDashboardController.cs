/*
 * Exposes six GET endpoints for AI-driven traffic on a site mapping, each a thin pass-through:
 * query-string values bind into a feature-specific input, the AiToolsValidateInput filter is
 * applied, the matching IAiTrafficDashboardService method is awaited with the request's
 * cancellation token, and ToActionResult(this) turns the service response into the HTTP result.
 * The controller holds no state beyond the injected service, so the endpoints are independent and
 * need no call order. Overview, source trend and source share return a single data object,
 * performance and countries return lists, and top pages returns a paged list.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// The service arrives through the primary constructor and is shared by all six actions of the
/// controller instance that ASP.NET Core creates for each request.
/// </summary>
public class AiTrafficDashboardController(IAiTrafficDashboardService aiTrafficDashboardService) : AiToolsApiControllerBase
{
    /// <summary>
    /// Get AI traffic overview metrics, comparison metrics and daily trend for a site mapping.
    /// Use this endpoint when you need current, comparison and trend metrics for AI-driven traffic.
    /// This endpoint does require Site Mapping
    /// </summary>
    /// <param name="input">AI traffic overview filters</param>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetAiTrafficOverviewResponse>> GetAiTrafficOverview(
        [FromQuery] GetAiTrafficOverviewInput input,
        CancellationToken cancellationToken
    )
    {
        // ASP.NET Core binds cancellationToken to the request's abort signal, so passing it on
        // lets the service observe a client disconnect.
        GoogleAnalyticsResultDataResponse<AiTrafficOverviewModel> result = await aiTrafficDashboardService.GetAiTrafficOverviewAsync(input, cancellationToken);

        // Every action uses this same conversion, so a change to how service responses map to HTTP
        // results belongs in ToActionResult rather than in each action.
        return result.ToActionResult(this);
    }

    /// <summary>
    /// Get AI traffic source trend points grouped by leading source and date.
    /// Use this endpoint when you need AI source trend data, by providing a metric like `sessions` or `keyEvents`.
    /// This endpoint does require Site Mapping.
    /// </summary>
    /// <param name="input">AI traffic source trend filters</param>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetAiTrafficSourceTrendResponse>> GetAiSourceTrend(
        [FromQuery] GetAiTrafficSourceTrendInput input,
        CancellationToken cancellationToken
    )
    {
        // Metric and Limit arrive as bound; their allowed values are declared on
        // GetAiTrafficSourceTrendInput as a fixed field list and a range of 1 to 100.
        GoogleAnalyticsResultDataResponse<AiTrafficSourceTrendModel> result = await aiTrafficDashboardService.GetAiTrafficSourceTrendAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }

    /// <summary>
    /// Get AI traffic share for the period.
    /// Use this endpoint when you need the share of total sessions by AI source for a chosen period.
    /// This endpoint does require Site Mapping
    /// </summary>
    /// <param name="input">AI traffic source share filters</param>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetAiTrafficSourceShareResponse>> GetAiSourceShare(
        [FromQuery] GetAiTrafficSourceShareInput input,
        CancellationToken cancellationToken
    )
    {
        // Limit on the share input is also restricted to 1 to 100, with a default of 5 when the
        // query omits it.
        GoogleAnalyticsResultDataResponse<AiTrafficSourceShareModel> result = await aiTrafficDashboardService.GetAiTrafficSourceShareAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }

    /// <summary>
    /// Get AI traffic source performance rows for the chosen period.
    /// Use this endpoint when you need the main-channel source performance table, with sorting and optional source filtering.
    /// This endpoint does require Site Mapping.
    /// </summary>
    /// <param name="input">AI traffic source performance filters</param>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetAiTrafficSourcePerformanceResponse>> GetAiSourcePerformance(
        [FromQuery] GetAiTrafficSourcePerformanceInput input,
        CancellationToken cancellationToken
    )
    {
        // The service returns the base list response, while the action declares
        // GetAiTrafficSourcePerformanceResponse, the type that adds CurrencyCode.
        GoogleAnalyticsListResponse<AiTrafficSourcePerformanceItemModel> result = await aiTrafficDashboardService.GetAiTrafficSourcePerformanceAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }

    /// <summary>
    /// Get AI traffic top landing pages for the selected period.
    /// Use this endpoint when you need top AI landing pages ranked by sessions or landing page.
    /// This endpoint does require Site Mapping
    /// </summary>
    /// <param name="input">AI traffic top pages filters</param>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetAiTrafficTopPagesResponse>> GetAiTopPages(
        [FromQuery] GetAiTrafficTopPagesInput input,
        CancellationToken cancellationToken
    )
    {
        // Top pages is the only paged result; its input derives from GoogleAnalyticsPagedInput and
        // brings its own SiteMappingId and SortBy rules.
        GoogleAnalyticsPagedListResponse<AiTrafficTopPageItemModel> result = await aiTrafficDashboardService.GetAiTrafficTopPagesAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }

    /// <summary>
    /// Get AI traffic top countries for the selected period.
    /// Use this endpoint when you need the main-channel country table for AI traffic.
    /// This endpoint does require Site Mapping
    /// </summary>
    /// <param name="input">AI traffic top countries filters</param>
    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetAiTrafficTopCountriesResponse>> GetAiTopCountries(
        [FromQuery] GetAiTrafficTopCountriesInput input,
        CancellationToken cancellationToken
    )
    {
        // Countries take only the shared dashboard input and a period, with no sort, search or
        // limit on the input.
        GoogleAnalyticsListResponse<AiTrafficTopCountryItemModel> result = await aiTrafficDashboardService.GetAiTrafficTopCountriesAsync(input, cancellationToken);

        return result.ToActionResult(this);
    }
}
