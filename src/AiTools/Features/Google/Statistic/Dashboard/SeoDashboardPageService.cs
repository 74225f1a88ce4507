/*
 * Assembles the search dashboard for one site mapping: totals compared with the previous period
 * plus graph series, and a list of the top pages ranked by change in a chosen metric. Both public
 * methods load the site mapping, work out which Google sources it has valid settings for, split
 * the period into a previous and a current date range, and branch on period type. Daily reads the
 * per-day repositories; every other type reads the periodic repositories with that type passed
 * through. Page views and positions are fetched once across both ranges and split in memory, and a
 * source without valid settings leaves its figures null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Helpers;
using EPiServer;
using EPiServer.Logging;
using EPiServer.Web;
using EPiServer.Web.Routing;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Holds only injected dependencies and a logger created on demand, so nothing computed for one
/// request carries over to the next.
/// </summary>
internal class SeoDashboardPageService : ISeoDashboardPageService
{
    private readonly IUrlResolver _urlResolver;
    private readonly ISiteMappingLoader _siteMappingLoader;
    private readonly IGscPageKeywordRepository _gscPageKeywordRepository;
    private readonly IGaPageViewsRepository _pageViewsRepository;
    private readonly IPeriodicGaPageViewsRepository _periodicPageViewsRepository;
    private readonly IGscPageKeywordPeriodicRepository _periodicPageKeywordRepository;
    private readonly DorvatixOptions _options;
    private ILogger _logger;
    private ILogger Logger
    {
        get
        {
            // The logger is fetched from LogManager on the first access and cached; only
            // GetPageTitle logs, so a run without failed routing never creates it.
            return _logger ??= LogManager.GetLogger(typeof(SeoDashboardPageService));
        }
    }
    /// <summary>
    /// Page size passed to both aggregate repositories; only the first page is ever requested, so
    /// at most this many pages are listed.
    /// </summary>
    private const int _topPagesCount = 10;

    public SeoDashboardPageService(IUrlResolver urlResolver,
        ISiteMappingLoader siteMappingLoader,
        IGscPageKeywordRepository gscPageKeywordRepository,
        IGaPageViewsRepository pageViewsRepository,
        IPeriodicGaPageViewsRepository periodicPageViewsRepository,
        IGscPageKeywordPeriodicRepository periodicPageKeywordRepository,
        DorvatixOptions options)
    {
        _urlResolver = urlResolver;
        _siteMappingLoader = siteMappingLoader;
        _gscPageKeywordRepository = gscPageKeywordRepository;
        _pageViewsRepository = pageViewsRepository;
        _periodicPageViewsRepository = periodicPageViewsRepository;
        _periodicPageKeywordRepository = periodicPageKeywordRepository;
        _options = options;
    }

    public async Task<GetDashboardPageStatisticResponse> GetPageStatisticsAsync(GetDashboardPageStatisticInput input, CancellationToken cancellationToken = default)
    {
        // SiteMappingId and the other nullable inputs are dereferenced with .Value, so a null id
        // throws InvalidOperationException before any repository is queried.
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);

        // A mapping that is not found gives false for both flags, so every Google query below is
        // skipped and the response holds only empty or null figures.
        bool hasGoogleAnalyticSettings = siteMapping?.HasValidGoogleAnalyticsSettings(_options.GoogleServices.UseOAuth) ?? false;
        bool hasGoogleSearchConsoleSettings = siteMapping?.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth) ?? false;

        (var previousRange, var currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);
        // Any period type other than Daily is read from the periodic tables, whose rows span a
        // StartDate to EndDate instead of a single Date.
        var periodType = input.Period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            return await GetDailyPageStatisticsAsync(input, previousRange, currentRange, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, cancellationToken);
        }

        return await GetPeriodicPageStatisticsAsync(input, previousRange, currentRange, periodType, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, cancellationToken);
    }

    public async Task<GetTopTrendingPagesResponse> GetTopTrendingPagesAsync(GetTopTrendingPagesInput input, CancellationToken cancellationToken = default)
    {
        var siteMapping = await _siteMappingLoader.GetAsync(input.SiteMappingId!.Value);

        bool hasGoogleAnalyticSettings = siteMapping?.HasValidGoogleAnalyticsSettings(_options.GoogleServices.UseOAuth) ?? false;
        bool hasGoogleSearchConsoleSettings = siteMapping?.HasValidGoogleSearchConsoleSettings(_options.GoogleServices.UseOAuth) ?? false;

        (var previousRange, var currentRange) = GscHelpers.GetDateRangesFromPeriodLength(input.Period);
        var periodType = input.Period.GetPeriodType();

        // The top pages are fetched whether or not either source has valid settings; the flags
        // only control the position lookup and what the builder is told.
        var topPages = await GetTopPagesAsync(input.Period, input.SiteMappingId!.Value, input.MetricType!.Value, input.TrendDirection!.Value, cancellationToken);

        if (periodType == GscPeriodType.Daily)
        {
            return await GetDailyTopTrendingPagesAsync(input, topPages, previousRange, currentRange, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, cancellationToken);
        }

        return await GetPeriodicTopTrendingPagesAsync(input, topPages, previousRange, currentRange, periodType, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, cancellationToken);
    }

    private async Task<GetDashboardPageStatisticResponse> GetDailyPageStatisticsAsync(
        GetDashboardPageStatisticInput input,
        DateRange previousRange,
        DateRange currentRange,
        bool hasGoogleAnalyticSettings,
        bool hasGoogleSearchConsoleSettings,
        CancellationToken cancellationToken)
    {
        // Without valid Search Console settings, summary stays null, and
        // CreateStatisticSummaryModel then fills only Views and GraphRanges.
        var summary = hasGoogleSearchConsoleSettings
            ? await _gscPageKeywordRepository.GetSearchMetricsSummaryAsync(input.SiteMappingId!.Value, input.Period, cancellationToken)
            : null;

        var summaryByDate = hasGoogleSearchConsoleSettings
            ? await _gscPageKeywordRepository.GetKeywordsSummaryByRangeAsync(
                input.SiteMappingId!.Value, currentRange.FromDate, currentRange.ToDate, cancellationToken)
            : [];

        decimal? views = null;
        decimal? previousViews = null;

        IEnumerable<GaPageViews>? pageViewsData = null;

        // These graph buckets end at the last day of the current range; when the helper returns
        // none, the page-view query is skipped entirely.
        var ranges = DateTimeHelper.GetGraphRangesFromPeriodLength(currentRange.ToDate, input.Period);

        if (hasGoogleAnalyticSettings)
        {
            // One query covers the previous range through the end of the current range and is then
            // split by date. For example, with a previous range of days 1 to 7 and a current range
            // of days 8 to 14, a row on day 3 with 5 views and one on day 10 with 7 views give
            // views 7 and previousViews 5.
            var allPageViewsData = ranges.Count == 0
                ? []
                : await _pageViewsRepository.GetManyAsync(input.SiteMappingId!.Value, fromDate: previousRange.FromDate, toDate: currentRange.ToDate, cancellationToken: cancellationToken);
            // This is a deferred LINQ filter, so it is evaluated again by the Sum below and by
            // SummaryGraphRanges.
            pageViewsData = allPageViewsData.Where(x => x.Date >= currentRange.FromDate);
            views = pageViewsData.Sum(x => x.Views);
            previousViews = allPageViewsData.Where(x => x.Date <= previousRange.ToDate).Sum(x => x.Views);
        }

        // Keywords are counted per graph bucket here, while the periodic path counts over the
        // whole current range.
        var numberOfKeywords = hasGoogleSearchConsoleSettings
            ? await _gscPageKeywordRepository.CountKeywordsAsync(input.SiteMappingId!.Value, gscPageId: null, ranges: ranges, cancellationToken: cancellationToken)
            : [];

        // Any source left as null or empty still yields the graph buckets; only that source's
        // series in them is missing.
        var summaryGraphRanges = GscHelpers.SummaryGraphRanges(ranges, summaryByDate, pageViewsData, numberOfKeywords);

        return new GetDashboardPageStatisticResponse
        {
            Data = CreateStatisticSummaryModel(summary, views, previousViews, summaryGraphRanges)
        };
    }

    private async Task<GetDashboardPageStatisticResponse> GetPeriodicPageStatisticsAsync(
        GetDashboardPageStatisticInput input,
        DateRange previousRange,
        DateRange currentRange,
        GscPeriodType periodType,
        bool hasGoogleAnalyticSettings,
        bool hasGoogleSearchConsoleSettings,
        CancellationToken cancellationToken)
    {
        var summary = hasGoogleSearchConsoleSettings
            ? await _periodicPageKeywordRepository.GetSearchMetricsSummaryAsync(input.SiteMappingId!.Value, input.Period, periodType, cancellationToken)
            : null;

        var summaryByDate = hasGoogleSearchConsoleSettings
            ? await _periodicPageKeywordRepository.GetKeywordsSummaryByRangeAsync(
                input.SiteMappingId!.Value, currentRange.FromDate, currentRange.ToDate, periodType, cancellationToken)
            : [];

        decimal? previousViews = null;
        decimal? views = null;

        IEnumerable<GaPageViewsPeriodic>? pageViewsData = null;

        var ranges = DateTimeHelper.GetGraphRangesFromPeriodLength(currentRange.ToDate, input.Period);

        if (hasGoogleAnalyticSettings)
        {
            var allPageViewsData = ranges.Count == 0
                ? []
                : await _periodicPageViewsRepository.GetManyAsync(input.SiteMappingId!.Value, previousRange.FromDate, currentRange.ToDate, periodType, null, cancellationToken: cancellationToken);
            // Periodic rows are split by their bounds: a row counts as current when it starts on
            // or after the current range start, and as previous when it ends on or before the
            // previous range end. A row that starts before the current range yet ends after the
            // previous range is counted in neither.
            pageViewsData = allPageViewsData.Where(x => x.StartDate >= currentRange.FromDate);
            // Here the current-range sum is stored in previousViews and the earlier sum in views;
            // the call below passes previousViews first, so CreateStatisticSummaryModel still gets
            // the current total as views.
            previousViews = pageViewsData.Sum(x => x.Views);
            views = allPageViewsData.Where(x => x.EndDate <= previousRange.ToDate).Sum(x => x.Views);
        }

        // Unlike the daily path, the keyword count is bounded by the current range dates, not by
        // the graph buckets.
        var numberOfKeywords = hasGoogleSearchConsoleSettings
            ? await _periodicPageKeywordRepository.CountKeywordsAsync(input.SiteMappingId!.Value, gscPageId: null, startDate: currentRange.FromDate, endDate: currentRange.ToDate, periodType: periodType, cancellationToken: cancellationToken)
            : [];

        var summaryGraphRanges = GscHelpers.SummaryGraphRanges(ranges, summaryByDate, pageViewsData, numberOfKeywords);

        return new GetDashboardPageStatisticResponse
        {
            Data = CreateStatisticSummaryModel(summary, previousViews, views, summaryGraphRanges)
        };
    }

    private async Task<GetTopTrendingPagesResponse> GetDailyTopTrendingPagesAsync(
        GetTopTrendingPagesInput input,
        List<GscPageAggregate> topPages,
        DateRange previousRange,
        DateRange currentRange,
        bool hasGoogleAnalyticSettings,
        bool hasGoogleSearchConsoleSettings,
        CancellationToken cancellationToken)
    {
        // Stays empty when Search Console has no valid settings, so the builder gets no position
        // rows for any page.
        IEnumerable<GscPagePositionProjected> positionData = Array.Empty<GscPagePositionProjected>();

        if (hasGoogleSearchConsoleSettings)
        {
            // Positions are requested only for the distinct page ids among the top pages, covering
            // the previous range through the end of the current range in one call.
            var previousPositionData = await _gscPageKeywordRepository.GetPagePositionsAsync(input.SiteMappingId!.Value,
                topPages.Select(x => x.GscPageId).Distinct(),
                fromDate: previousRange.FromDate,
                toDate: currentRange.ToDate,
                cancellationToken);

            // For each page, keeps only its latest row from the previous range. For example,
            // previous rows on days 2 and 5 and current rows on days 9 and 12 leave the rows for
            // days 5, 9 and 12 for that page.
            var pageSummaryByDateFromPrevious = previousPositionData
                .Where(x => x.Date <= previousRange.ToDate)
                .GroupBy(x => x.GscPageId)
                .Select(group => group.OrderByDescending(y => y.Date).First());

            positionData = previousPositionData
                .Where(x => x.Date >= currentRange.FromDate)
                .Concat(pageSummaryByDateFromPrevious);
        }

        return new GetTopTrendingPagesResponse
        {
            Data = new TopTrendingPages
            {
                Pages = topPages.Select(pageAggregate => PageStatisticModelBuilder.Build(
                    pageAggregate, positionData, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, getPageTitle: () => GetPageTitle(pageAggregate.Url)))
            }
        };
    }

    private async Task<GetTopTrendingPagesResponse> GetPeriodicTopTrendingPagesAsync(
        GetTopTrendingPagesInput input,
        List<GscPageAggregate> topPages,
        DateRange previousRange,
        DateRange currentRange,
        GscPeriodType periodType,
        bool hasGoogleAnalyticSettings,
        bool hasGoogleSearchConsoleSettings,
        CancellationToken cancellationToken)
    {
        IEnumerable<PeriodicPagePositionProjected> positionData = Array.Empty<PeriodicPagePositionProjected>();

        if (hasGoogleSearchConsoleSettings)
        {
            var previousPositionData = await _periodicPageKeywordRepository.GetPagePositionsAsync(
                input.SiteMappingId!.Value,
                topPages.Select(x => x.GscPageId).Distinct(),
                previousRange.FromDate,
                currentRange.ToDate,
                periodType,
                cancellationToken);

            // For the previous side, keeps each page's latest period that ends on or before the
            // end of the previous range.
            var pageSummaryFromPrevious = previousPositionData
                .Where(x => x.EndDate <= previousRange.ToDate)
                .GroupBy(x => x.GscPageId)
                .Select(x => x.OrderByDescending(y => y.EndDate).First());

            // Current rows are those periods starting on or after the current range start; the
            // single previous row per page is appended after them.
            positionData = previousPositionData
                .Where(x => x.StartDate >= currentRange.FromDate)
                .Concat(pageSummaryFromPrevious);
        }

        return new GetTopTrendingPagesResponse
        {
            Data = new TopTrendingPages
            {
                Pages = topPages.Select(pageAggregate => PageStatisticModelBuilder.Build(
                    pageAggregate, positionData, hasGoogleAnalyticSettings, hasGoogleSearchConsoleSettings, getPageTitle: () => GetPageTitle(pageAggregate.Url)))
            }
        };
    }

    private static DashboardPageStatisticModel CreateStatisticSummaryModel(
        SearchMetricsSummaryProjected? summary,
        decimal? views,
        decimal? previousViews,
        IEnumerable<SummaryGraphRange> summaryGraphRanges)
    {
        // Views is built even when summary is null, and views and previousViews stay null when
        // Google Analytics has no valid settings.
        var viewsNumber = DecimalNumberModel.Create(views, previousViews);

        if (summary is null)
        {
            return new DashboardPageStatisticModel
            {
                Views = viewsNumber,
                GraphRanges = summaryGraphRanges
            };
        }

        // The integer totals are converted to decimal so that every metric goes through the same
        // DecimalNumberModel.Create comparison.
        var clicksNumber = DecimalNumberModel.Create(summary.Clicks, summary.PreviousClicks);
        var impressionsNumber = DecimalNumberModel.Create(summary.Impressions, summary.PreviousImpressions);
        var keywordsNumber = DecimalNumberModel.Create(summary.Keywords, summary.PreviousKeywords);
        // reverse is set because a smaller average position means the page ranks higher in
        // results.
        var positionNumber = DecimalNumberModel.Create(summary.Position, summary.PreviousPosition, reverse: true);

        // CTR is derived from the summed clicks and impressions for each range, not averaged from
        // per-page rates.
        var ctr = GscHelpers.CalculateCtr(summary.Clicks, summary.Impressions);
        var previousCtr = GscHelpers.CalculateCtr(summary.PreviousClicks, summary.PreviousImpressions);
        var ctrNumber = DecimalNumberModel.Create(ctr, previousCtr);

        return new DashboardPageStatisticModel
        {
            Clicks = clicksNumber,
            Impressions = impressionsNumber,
            Keywords = keywordsNumber,
            Position = positionNumber,
            Views = viewsNumber,
            Ctr = ctrNumber,
            GraphRanges = summaryGraphRanges
        };
    }

    private async Task<List<GscPageAggregate>> GetTopPagesAsync(
        PeriodLength period,
        Guid siteMappingId,
        MetricType metricType,
        TrendDirection trendDirection,
        CancellationToken cancellationToken)
    {
        var periodType = period.GetPeriodType();

        // A metric type not matched below leaves orderByColumn null, and that null is passed to
        // the repository as it is.
        string? orderByColumn = null;
        switch (metricType)
        {
            case MetricType.Clicks:
                orderByColumn = nameof(GscPageAggregate.ClicksDifference);
                break;
            case MetricType.Impressions:
                orderByColumn = nameof(GscPageAggregate.ImpressionsDifference);
                break;
            case MetricType.CTR:
                orderByColumn = nameof(GscPageAggregate.CtrDifference);
                break;
            case MetricType.AveragePosition:
                orderByColumn = nameof(GscPageAggregate.PositionDifference);
                break;
        }

        // Increasing sorts differences from largest down, so the biggest gains come first;
        // Decreasing sorts ascending, so the most negative differences come first.
        var orderByDescending = trendDirection == TrendDirection.Increasing;

        // Both branches take page 1 with _topPagesCount rows and return only the items from the
        // repository result.
        return periodType == GscPeriodType.Daily
            ? (await _gscPageKeywordRepository.GetPageAggregatesAsync(
                siteMappingId, period, searchText: null, sortBy: orderByColumn, sortDesc: orderByDescending, page: 1, itemsPerPage: _topPagesCount, skipNullPositionDifference: true, cancellationToken: cancellationToken)).data
            : (await _periodicPageKeywordRepository.GetPageAggregatesAsync(
                siteMappingId, period, periodType, searchText: null, sortBy: orderByColumn, sortDesc: orderByDescending, page: 1, itemsPerPage: _topPagesCount, skipNullPositionDifference: true, cancellationToken: cancellationToken)).data;
    }

    /// <summary>
    /// Resolves a page URL to its content name through EPiServer routing; a URL that matches no
    /// content yields null.
    /// </summary>
    private string? GetPageTitle(string url)
    {
        try
        {
            var page = _urlResolver.Route(new UrlBuilder(url), ContextMode.Default);
            return page?.Name;
        }
        catch (Exception ex)
        {
            // Routing failures are logged and turned into a null title, so one bad URL does not
            // fail the whole trending list.
            Logger.Error($"Failed to resolve url {url} to get page title. Exception: {ex}");
            return null;
        }
    }
}
