/*
 * Builds and runs Analytics Data API reports for one geographic location and for landing pages,
 * turning raw rows into typed result items. Detail overviews send a totals report and a per-period
 * trend report in parallel, both with the same scope filter, and pad the trend with empty periods.
 * Landing-page trends run two reports in sequence: the first picks the top pages, and the second
 * fetches per-period values for just those pages. Both public landing-page methods go through
 * ExecuteCachedReportAsync with a request-derived cache key, and quotas from several reports are
 * merged into one result.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using DateRange = Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.DateRange;
using Google.Analytics.Data.V1Beta;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Uses one shared filter and metric list for both reports, so totals and trend always describe
    /// the same traffic.
    /// </summary>
    private static async Task<GetGeographicLocationDetailOverviewApiResults> GetGeographicLocationDetailOverviewAsync(
        GetGeographicLocationDetailOverviewApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var metrics = CreateTrafficPerformanceMetrics();
        var dimensionFilter = CreateGeographicScopeFilter(
            request.DataStreamId,
            request.CountryId,
            request.LocationScopeLevel,
            request.LocationScopeValue,
            request.LocationScopePath);
        // Has no dimensions but can carry several date ranges; each row's first dimension value is
        // then expected to be the date range name, which CreateGeographicDetailOverviewItem
        // matches on.
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            DimensionFilter = dimensionFilter,
            DateRanges = { request.DateRanges },
            Metrics = { metrics }
        };
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        var trendRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = periodDimension } },
            DimensionFilter = dimensionFilter,
            DateRanges = { request.TrendDateRange },
            Metrics = { metrics }
        };
        // Sorts periods numerically, so a value like 202410 comes after 20249 rather than being
        // compared as text.
        trendRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));

        var reportTask = RunReportAsync(client, reportRequest, cancellationToken);
        var trendTask = RunReportAsync(client, trendRequest, cancellationToken);
        // Both reports are started before either is awaited, so they run at once; WhenAll surfaces
        // a failure from either, and the two later awaits only read finished results.
        await Task.WhenAll(reportTask, trendTask);
        var report = await reportTask;
        var trendReport = await trendTask;

        return new GetGeographicLocationDetailOverviewApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                ToPropertyQuota(report.PropertyQuota),
                ToPropertyQuota(trendReport.PropertyQuota)),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = request.DateRanges
                .Select(dateRange => CreateGeographicDetailOverviewItem(report.Rows, dateRange.Name, metrics.Length))
                .ToList(),
            Trend = GoogleAnalyticsPeriodHelper.FillMissingPeriods(
                request.TrendDateRange.StartDate,
                request.TrendDateRange.EndDate,
                request.PeriodType,
                trendReport.Rows
                    .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= metrics.Length)
                    .Select(row =>
                    {
                        var item = new GeographicLocationDetailOverviewTrendApiItem
                        {
                            DateRange = GetTrendDateRange(row.DimensionValues[0].Value, request.PeriodType),
                            Date = GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType)
                        };
                        PopulateTrafficOverviewMetrics(item, row);
                        return item;
                    }),
                item => item.Date,
                period => new GeographicLocationDetailOverviewTrendApiItem
                {
                    DateRange = period,
                    Date = period.FromDate
                })
        };
    }

    /// <summary>
    /// ANDs the stream/country filter with scopeDimension = scopeValue, then adds one equality
    /// filter per extra path segment. For example, with scopeDimension "city" and a path that
    /// parses into (region, R) and (city, C), only region = R is added, because the city level is
    /// already filtered.
    /// </summary>
    private static FilterExpression CreateGeographicScopeFilter(
        string? dataStreamId,
        string? countryId,
        string? scopeDimension,
        string? scopeValue,
        string? scopePath)
    {
        var filter = CombineDimensionFilters(
            CreateDimensionFilter(dataStreamId, countryId),
            CreateStringDimensionFilter(scopeDimension, scopeValue, false));

        // An empty or unparsable path is not an error; only the single scope level narrows the
        // filter.
        if (!GeographicScopePath.TryParse(scopePath, out var segments))
        {
            return filter;
        }

        foreach (var segment in segments.Where(segment => !string.Equals(segment.Key, scopeDimension, StringComparison.Ordinal)))
        {
            filter = CombineDimensionFilters(filter, CreateStringDimensionFilter(segment.Key, segment.Value, false));
        }

        return filter;
    }

    /// <summary>
    /// A parent scope is applied only when both its level and value are non-blank; otherwise only
    /// stream and country narrow the location list.
    /// </summary>
    private static FilterExpression CreateGeographicLocationFilter(GetGeographicLocationPerformanceApiRequest request)
    {
        if (!string.IsNullOrWhiteSpace(request.ParentScopeLevel) && !string.IsNullOrWhiteSpace(request.ParentScopeValue))
        {
            return CreateGeographicScopeFilter(
                request.DataStreamId,
                request.CountryId,
                request.ParentScopeLevel,
                request.ParentScopeValue,
                request.ParentScopePath);
        }

        return CreateDimensionFilter(request.DataStreamId, request.CountryId);
    }

    private static FilterExpression CreateGeographicDistributionFilter(GetGeographicDistributionApiRequest request)
    {
        if (!string.IsNullOrWhiteSpace(request.ParentScopeLevel) && !string.IsNullOrWhiteSpace(request.ParentScopeValue))
        {
            return CreateGeographicScopeFilter(
                request.DataStreamId,
                request.CountryId,
                request.ParentScopeLevel,
                request.ParentScopeValue,
                request.ParentScopePath);
        }

        return CreateDimensionFilter(request.DataStreamId, request.CountryId);
    }

    /// <summary>
    /// Picks the sort key in three steps: the level dimension itself when SortBy names it, a known
    /// traffic-acquisition metric when SortBy is one, and sessions for anything else. For example,
    /// SortBy "city" with Level "city" sorts by name, and an unknown field sorts by sessions.
    /// </summary>
    private static OrderBy CreateGeographicLocationOrderBy(GetGeographicLocationPerformanceApiRequest request)
    {
        var sortBy = request.SortBy;
        var fieldName = sortBy;
        return fieldName == request.Level
            ? CreateDimensionOrderBy(request.Level, request.SortDesc)
            : GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields.Contains(fieldName)
                ? CreateMetricOrderBy(fieldName, request.SortDesc)
                : CreateMetricOrderBy("sessions", request.SortDesc);
    }

    /// <summary>
    /// Takes the first row whose first dimension value equals the range name ordinally and that has
    /// every metric. If no row matches, the item keeps only its name and its metrics stay at their
    /// defaults.
    /// </summary>
    private static GeographicLocationDetailOverviewApiItem CreateGeographicDetailOverviewItem(IEnumerable<Row> rows, string dateRangeName, int metricCount)
    {
        var item = new GeographicLocationDetailOverviewApiItem
        {
            DateRangeName = dateRangeName
        };

        var row = rows.FirstOrDefault(candidate =>
            candidate.DimensionValues.Count > 0 &&
            string.Equals(candidate.DimensionValues[0].Value, dateRangeName, StringComparison.Ordinal) &&
            candidate.MetricValues.Count >= metricCount);

        if (row is not null)
        {
            PopulateTrafficOverviewMetrics(item, row);
        }

        return item;
    }

    public Task<Result<GetLandingPageTrendApiResults>> GetLandingPageTrendAsync(
        GetLandingPageTrendApiRequest request,
        CancellationToken cancellationToken = default)
    {
        // The trend report is cached under a key built from the request, so identical requests
        // within the lifetime reuse the result.
        var cacheKey = _cacheKeyHelper.CreateLandingPageTrendCacheKey(request);
        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunLandingPageTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPageTrend,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetLandingPageDistributionApiResults>> GetLandingPageDistributionAsync(
        GetLandingPageDistributionApiRequest request,
        CancellationToken cancellationToken = default)
    {
        // A non-positive limit is rejected before any cache lookup or API call, with the same
        // localized message used for report failures.
        if (request.Limit <= 0)
        {
            return Result<GetLandingPageDistributionApiResults>.Failure(
                _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPageDistribution));
        }

        var cacheKey = _cacheKeyHelper.CreateLandingPageDistributionCacheKey(request);
        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetLandingPageDistributionAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetLandingPageDistribution,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    private static FilterExpression CreateLandingPageFilter(IEnumerable<string> landingPages)
    {
        // Case-sensitive matching keeps the values exactly as returned by the top-pages report, in
        // line with the ordinal Distinct applied to them.
        var inListFilter = new Filter.Types.InListFilter
        {
            CaseSensitive = true
        };
        inListFilter.Values.AddRange(landingPages);

        return new FilterExpression
        {
            Filter = new Filter
            {
                FieldName = "landingPage",
                InListFilter = inListFilter
            }
        };
    }

    private static async Task<GetLandingPageTrendApiResults> RunLandingPageTrendAsync(
        GetLandingPageTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The same base filter is reused in the second request, so trend values cover the same
        // stream and country as the ranking.
        var baseFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId);
        var selectedMetric = CreateTrafficPerformanceMetric(request.Metric);
        var topPagesRequest = CreateReportRequest(
            request.PropertyId,
            ["landingPage"],
            [selectedMetric],
            baseFilter,
            [request.DateRange]);
        topPagesRequest.Limit = request.Limit;
        // Highest metric first, with the page path as a tie-breaker, so the top N stay stable when
        // values are equal.
        topPagesRequest.OrderBys.Add(CreateMetricOrderBy(request.Metric, true));
        topPagesRequest.OrderBys.Add(CreateDimensionOrderBy("landingPage", false));
        var topPagesReport = await RunReportAsync(client, topPagesRequest, cancellationToken);
        var landingPages = topPagesReport.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .Select(row => row.DimensionValues[0].Value)
            .Distinct(StringComparer.Ordinal)
            .ToList();

        // With no ranked pages the trend query is skipped, and the result carries only the first
        // report's quota.
        if (landingPages.Count == 0)
        {
            return new GetLandingPageTrendApiResults
            {
                PropertyQuota = ToPropertyQuota(topPagesReport.PropertyQuota),
                CurrencyCode = topPagesReport.Metadata?.CurrencyCode ?? string.Empty,
                Items = []
            };
        }

        // Limits the trend to the ranked pages; without this the second report would return every
        // landing page.
        var trendFilter = CombineDimensionFilters(baseFilter, CreateLandingPageFilter(landingPages));
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        var trendRequest = CreateReportRequest(
            request.PropertyId,
            ["landingPage", periodDimension],
            [selectedMetric],
            trendFilter,
            [request.DateRange]);
        // A high row cap, since this report has one row per page per period; the first request's
        // Limit has already capped how many pages there are.
        trendRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;
        trendRequest.OrderBys.Add(CreateDimensionOrderBy("landingPage", false));
        trendRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));
        var trendReport = await RunReportAsync(client, trendRequest, cancellationToken);

        return new GetLandingPageTrendApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                ToPropertyQuota(topPagesReport.PropertyQuota),
                ToPropertyQuota(trendReport.PropertyQuota)),
            CurrencyCode = trendReport.Metadata?.CurrencyCode ?? topPagesReport.Metadata?.CurrencyCode ?? string.Empty,
            Items = ParseLandingPageTrendItems(trendReport, request.PeriodType, request.DateRange, landingPages)
        };
    }

    private static IEnumerable<LandingPageTrendApiItem> ParseLandingPageTrendItems(
        RunReportResponse response,
        global::Dorvatix.CMS.AiAssistant.Data.Types.GscPeriodType periodType,
        global::Google.Analytics.Data.V1Beta.DateRange dateRange,
        IReadOnlyList<string> landingPages)
    {
        // Dimension positions are read from the response header instead of being assumed from the
        // request order.
        var dimensions = CreateDimensionIndexes(response);
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);
        // Every row is skipped if the header lacks either the page or the period dimension, and
        // all values then fall back to defaults.
        var valuesByLandingPageAndPeriod = response.Rows
            .Where(row => dimensions.ContainsKey("landingPage") &&
                dimensions.ContainsKey(periodDimension) &&
                row.DimensionValues.Count > dimensions["landingPage"] &&
                row.DimensionValues.Count > dimensions[periodDimension] &&
                row.MetricValues.Count > 0)
            .ToDictionary(
                row => (
                    LandingPage: row.DimensionValues[dimensions["landingPage"]].Value,
                    PeriodStart: ParsePeriodStart(row.DimensionValues[dimensions[periodDimension]].Value, periodType)),
                row => ParseDecimalMetric(row.MetricValues[0].Value));

        // Builds the full period grid from the date range, not from the rows, so periods with no
        // data still appear. For example, three weekly periods and two pages give three items,
        // each listing both pages in ranking order, with any missing page-period pair filled with
        // the default value.
        return GoogleAnalyticsPeriodHelper.CreatePeriodRanges(dateRange.StartDate, dateRange.EndDate, periodType)
            .Select(period => new LandingPageTrendApiItem
            {
                DateRange = period,
                LandingPages = landingPages
                    .Select(landingPage => new LandingPageTrendMetricsApiItem
                    {
                        LandingPage = landingPage,
                        Value = valuesByLandingPageAndPeriod.GetValueOrDefault((landingPage, period.FromDate))
                    })
                    .ToList()
            })
            .ToList();
    }
}
