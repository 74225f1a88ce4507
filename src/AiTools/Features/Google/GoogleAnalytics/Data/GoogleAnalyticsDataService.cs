/*
 * Builds AI-traffic reports against an analytics property and returns them as results with quota
 * details. Each public method hands a fetch delegate and a failure-message selector to a shared
 * wrapper. Overview, overview-trend and source-share results are cached under keys from
 * _cacheKeyHelper; the other reports go through the uncached wrapper. The source trend runs two
 * reports in order: first it picks the top providers, then it fetches per-source, per-period rows
 * for the raw sources behind them. Each step keeps its own cache entry and uses a per-key lock
 * with a second cache check, so only one caller fetches while the others wait. Trend results are
 * padded so that every period in the requested range appears.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    private const string DateRangeDimensionName = "dateRange";
    private const int MaxMetricsPerReport = 10;

    private GoogleAnalyticsDataCacheKeyHelper _cacheKeyHelper;
    private IGoogleConnectionService _connectionService;
    private IGoogleConnectionLoader _connectionLoader;
    private IGoogleAnalyticsDataServiceFactory _dataServiceFactory;
    private IGoogleServiceAccountLoader _serviceAccountLoader;
    private ILocalizationService _localizationService;
    private IGoogleAnalyticsAdminService _adminService;
    /// <summary>
    /// Shared by the source selection and the source trend. Each of their entries is set with an
    /// explicit size, 262144 and 131072 respectively.
    /// </summary>
    private IAiAssistantMemoryCache _cache;
    private readonly DorvatixOptions _options;

    /// <summary>
    /// The key is built from the request alone, so identical requests share one cached result. The
    /// final argument, 86400, is the same one-day figure that GetCacheDurationSecondsAsync takes as
    /// its default below.
    /// </summary>
    public async Task<Result<GetAiTrafficOverviewApiResults>> GetAiTrafficOverviewAsync(
        GetAiTrafficOverviewApiRequest request, CancellationToken cancellationToken)
    {
        string cacheKey = _cacheKeyHelper.CreateAiTrafficOverviewCacheKey(request);

        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, ct) => GetAiTrafficOverviewAsync(request, client, ct),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficOverview,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// Same caching pattern as the overview, keyed by the trend request and given the one-day
    /// figure.
    /// </summary>
    public async Task<Result<GetAiTrafficOverviewTrendApiResults>> GetAiTrafficOverviewTrendAsync(
        GetAiTrafficOverviewTrendApiRequest request, CancellationToken cancellationToken)
    {
        string cacheKey = _cacheKeyHelper.CreateAiTrafficOverviewTrendCacheKey(request);

        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, ct) => GetAiTrafficOverviewTrendAsync(request, client, ct),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficOverviewTrend,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// Goes through the uncached wrapper because the fetch delegate does its own two-step caching,
    /// keyed by the request and by the sources it selects.
    /// </summary>
    public async Task<Result<GetAiTrafficSourceTrendApiResults>> GetAiTrafficSourceTrendAsync(
        GetAiTrafficSourceTrendApiRequest request, CancellationToken cancellationToken)
    {
        return await ExecuteGoogleAnalyticsReportAsync(
            request,
            (client, ct) => GetAiTrafficSourceTrendAsync(request, client, ct),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficSourceTrend,
            cancellationToken);
    }

    public async Task<Result<GetAiTrafficSourceShareApiResults>> GetAiTrafficSourceShareAsync(
        GetAiTrafficSourceShareApiRequest request, CancellationToken cancellationToken)
    {
        string cacheKey = _cacheKeyHelper.CreateAiTrafficSourceShareCacheKey(request);

        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, ct) => GetAiTrafficSourceShareAsync(request, client, ct),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficSourceShare,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetAiTrafficSourcePerformanceApiResults>> GetAiTrafficSourcePerformanceAsync(
        GetAiTrafficSourcePerformanceApiRequest request, CancellationToken cancellationToken)
    {
        return await ExecuteGoogleAnalyticsReportAsync(
            request,
            (client, ct) => GetAiTrafficSourcePerformanceAsync(request, client, ct),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficSourcePerformance,
            cancellationToken);
    }

    public async Task<Result<GetAiTrafficTopPagesApiResults>> GetAiTrafficTopPagesAsync(
        GetAiTrafficTopPagesApiRequest request, CancellationToken cancellationToken)
    {
        // Rejects a non-positive Limit or a negative Offset before any connection is made. For
        // example, Limit 0 or Offset -1 returns the translated top-pages failure message.
        if (request.Limit <= 0 || request.Offset < 0)
        {
            return Result<GetAiTrafficTopPagesApiResults>.Failure(
                _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficTopPages));
        }

        return await ExecuteGoogleAnalyticsReportAsync(
            request,
            (client, ct) => GetAiTrafficTopPagesAsync(request, client, ct),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficTopPages,
            cancellationToken);
    }

    public async Task<Result<GetAiTrafficTopCountriesApiResults>> GetAiTrafficTopCountriesAsync(
        GetAiTrafficTopCountriesApiRequest request, CancellationToken cancellationToken)
    {
       return await ExecuteGoogleAnalyticsReportAsync(
            request,
            (client, ct) => GetAiTrafficTopCountriesAsync(request, client, ct),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetAiTrafficTopCountries,
            cancellationToken);
    }

    // =========================================================================
    // REPORT IMPLEMENTATIONS
    // =========================================================================

    private static async Task<GetAiTrafficOverviewApiResults> GetAiTrafficOverviewAsync(
        GetAiTrafficOverviewApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // Every requested date range goes into one report, so the ranges share the same metrics
        // and filter and can be compared.
        List<DateRange> comparableDateRanges = [.. request.DateRanges];
        Metric[] aiTrafficMetrics = CreateTrafficPerformanceMetrics();

        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Metrics = { aiTrafficMetrics },
            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { comparableDateRanges }
        };
        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);

        // Rows with no dimension value, or with fewer metric values than were requested, are
        // skipped so that PopulateTrafficOverviewMetrics can index every metric. The first
        // dimension value is kept as DateRangeName, which yields one item per returned range.
        IEnumerable<Row> rows = response.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= aiTrafficMetrics.Length);

        return new()
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            MetricsByDateRange = rows.Select(row =>
            {
                var item = new AiTrafficOverviewMetricsApiItem { DateRangeName = row.DimensionValues[0].Value };
                PopulateTrafficOverviewMetrics(item, row);
                return item;
            }).ToList()
        };
    }

    private static async Task<GetAiTrafficOverviewTrendApiResults> GetAiTrafficOverviewTrendAsync(
        GetAiTrafficOverviewTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // The period type picks the time dimension. The same period type is then used to turn each
        // dimension value into a date range and start date, and to build the list of periods to
        // fill.
        string dimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        Metric[] aiTrafficTrendMetrics = CreateTrafficPerformanceMetrics();

        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = dimension } },
            Metrics = { aiTrafficTrendMetrics },
            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };
        // Orders rows by the period dimension treated as a number.
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(dimension));

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);

        // Left lazy; FillMissingPeriods enumerates it once while building the final list.
        var actualItems = response.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= aiTrafficTrendMetrics.Length)
            .Select(row =>
            {
                var item = new AiTrafficOverviewTrendApiItem
                {
                    DateRange = GetTrendDateRange(row.DimensionValues[0].Value, request.PeriodType),
                    Date = GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType)
                };
                PopulateTrafficOverviewMetrics(item, row);
                return item;
            });

        // Periods between StartDate and EndDate that have no matching row, matched on Date, are
        // added as items carrying only DateRange and Date. The trend therefore has no gaps.
        return new()
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(
                request.DateRange.StartDate,
                request.DateRange.EndDate,
                request.PeriodType,
                actualItems,
                item => item.Date,
                period => new() { DateRange = period, Date = period.FromDate })
        };
    }

    private async Task<GetAiTrafficSourceTrendApiResults> GetAiTrafficSourceTrendAsync(
        GetAiTrafficSourceTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // Copies the cache field into a local; all later reads and writes in this method go
        // through it.
        IAiAssistantMemoryCache cache = _cache;
        // Always include sessions so they are available alongside the selected metric.
        List<string> reportMetrics = [request.Metric];
        // Makes sure sessions are always in the metric list. If the selected metric is itself
        // "sessions", the list holds one entry and metricIndex and sessionsIndex are both 0. For
        // Metric "activeUsers" the list becomes ["activeUsers", "sessions"], giving indices 0 and
        // 1.
        if (!reportMetrics.Contains("sessions"))
        {
            reportMetrics.Add("sessions");
        }

        // Sources are chosen before any trend lookup because the trend cache key includes them.
        // Different top sources therefore produce a different cache entry.
        AiTrafficSourceSelection sourceSelection = await GetTopAiTrafficSourcesAsync(request, reportMetrics, client, cancellationToken);
        IReadOnlyList<string> selectedSources = sourceSelection.Sources;
        // When no source qualifies, no trend report runs and only the selection quota is returned.
        if (selectedSources.Count == 0)
        {
            return new() { PropertyQuota = sourceSelection.PropertyQuota };
        }

        string cacheKey = _cacheKeyHelper.CreateAiTrafficSourceTrendCacheKey(request, selectedSources);
        // On a hit, the cached quota is replaced by a merge of this call's selection quota alone,
        // because no trend report ran. That quota is null when the selection itself came from
        // cache.
        if (cache.Get(cacheKey) is GetAiTrafficSourceTrendApiResults cachedApiResults)
        {
            return cachedApiResults with
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(sourceSelection.PropertyQuota)
            };
        }

        using IDisposable cacheLock = await GoogleAnalyticsCacheLock.AcquireAsync(cacheKey, cancellationToken);

        // Checked again after taking the lock: a caller that held the lock first may have stored
        // the result in the meantime, so only that first caller runs the report.
        if (cache.Get(cacheKey) is GetAiTrafficSourceTrendApiResults lockedCachedApiResults)
        {
            return lockedCachedApiResults with
            {
                PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(sourceSelection.PropertyQuota)
            };
        }

        // The cache lifetime is read before the report runs, with 86400 seconds as the default
        // passed in.
        int cacheDurationSeconds = await GetCacheDurationSecondsAsync(request, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds, cancellationToken);
        string dimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);

        // The source filter is combined with the stream and country filter, so rows cover only the
        // selected raw sources. Rows carry the source as their first dimension and the period as
        // their second.
        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = "sessionSource" },
                new Dimension { Name = dimension }
            },
            DimensionFilter = CombineDimensionFilters(
                CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
                CreateAiTrafficSourceFilter(selectedSources)),
            DateRanges = { request.DateRange },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };

        reportRequest.Metrics.AddRange(
            reportMetrics.Select(CreateAiTrafficSourceMetric));

        // Orders rows by source name, then by period as a number within each source.
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource"));
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(dimension));
        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);
        // These indices match the order in which reportMetrics was added to the request, so each
        // value is read from the right metric column.
        int metricIndex = reportMetrics.ToList().IndexOf(request.Metric);
        int sessionsIndex = reportMetrics.ToList().IndexOf("sessions");

        // Rows with fewer than two dimensions, or too few metric values to reach both indices, are
        // dropped. The metric is parsed as a decimal and sessions as an integer.
        var actualItems = response.Rows
            .Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > metricIndex && row.MetricValues.Count > sessionsIndex)
            .Select(row => new AiTrafficSourceTrendApiItem
            {
                Source = row.DimensionValues[0].Value,
                DateRange = GetTrendDateRange(row.DimensionValues[1].Value, request.PeriodType),
                Date = GetTrendStartDate(row.DimensionValues[1].Value, request.PeriodType),
                Value = ParseDecimalMetric(row.MetricValues[metricIndex].Value),
                Sessions = ParseIntMetric(row.MetricValues[sessionsIndex].Value)
            })
            .ToList();

        // Fills the grid of selected sources by periods. With 2 sources and 4 periods the result
        // has 8 items, and missing ones carry only Source, DateRange and Date.
        IReadOnlyList<AiTrafficSourceTrendApiItem> filledItems = GoogleAnalyticsPeriodHelper.FillMissingEntityPeriods(
            request.DateRange.StartDate,
            request.DateRange.EndDate,
            request.PeriodType,
            selectedSources,
            source => source,
            actualItems,
            item => item.Source,
            item => item.Date,
            (source, period) => new()
            {
                Source = source,
                DateRange = period,
                Date = period.FromDate
            });

        // Merges the quota from both reports. The merged quota is stored too, but cache hits above
        // replace it.
        GetAiTrafficSourceTrendApiResults apiResults = new()
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                sourceSelection.PropertyQuota,
                ToPropertyQuota(response.PropertyQuota)),
            Items = filledItems
        };

        // Cached under the key that includes the selected sources, with a size of 131072 and the
        // lifetime read earlier.
        cache.SetWithSize(cacheKey, apiResults, 131072L, TimeSpan.FromSeconds(cacheDurationSeconds));

        return apiResults;
    }

    /// <summary>
    /// Picks the top providers by the requested metric and returns every raw source name behind
    /// them. The quota is null when the answer comes from cache.
    /// </summary>
    private async Task<AiTrafficSourceSelection> GetTopAiTrafficSourcesAsync(
    GetAiTrafficSourceTrendApiRequest request,
    IReadOnlyList<string> reportMetrics,
    BetaAnalyticsDataClient client,
    CancellationToken cancellationToken)
    {
        // The key depends on the request only, not on any source list, so it can be looked up
        // before the sources are known.
        string cacheKey = _cacheKeyHelper.CreateAiTrafficSourceTrendSourcesCacheKey(request);

        if (_cache.Get(cacheKey) is IReadOnlyList<string> cachedSources)
        {
            return new(cachedSources, null);
        }

        using IDisposable cacheLock = await GoogleAnalyticsCacheLock.AcquireAsync(cacheKey, cancellationToken);

        // Same lock-then-recheck pattern as the trend step, so concurrent callers run the
        // selection report only once.
        if (_cache.Get(cacheKey) is IReadOnlyList<string> lockedCachedSources)
        {
            return new(lockedCachedSources, null);
        }

        int cacheDurationSeconds = await GetCacheDurationSecondsAsync(request, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds, cancellationToken);

        // Only the source dimension is requested, so each row totals one raw source over the whole
        // date range.
        RunReportRequest reportRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = "sessionSource" }
            },
            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };

        reportRequest.Metrics.AddRange(
            reportMetrics.Select(CreateAiTrafficSourceMetric));

        // Orders by the requested metric, highest first, with the source name breaking ties.
        reportRequest.OrderBys.Add(CreateMetricOrderBy(request.Metric, desc: true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource"));

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);
        int metricIndex = reportMetrics.ToList().IndexOf(request.Metric);
        int sessionsIndex = reportMetrics.ToList().IndexOf("sessions");

        var sourceMetricItems = response.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > metricIndex && row.MetricValues.Count > sessionsIndex)
            .Select(row => new AiTrafficSourceMetricItem
            {
                Source = row.DimensionValues[0].Value,
                Value = ParseDecimalMetric(row.MetricValues[metricIndex].Value),
                Sessions = ParseIntMetric(row.MetricValues[sessionsIndex].Value)
            })
            .ToList();

        // Raw sources are grouped by the provider name that AiTrafficSourceNameResolver returns,
        // and AggregateAiTrafficSourceMetric totals each group. Providers are ranked by total,
        // with ties broken by ordinal name, and Limit of them are kept. Two raw sources resolving
        // to one provider take a single slot, so Limit 1 can still keep both. The set ignores
        // case.
        HashSet<string> selectedProviders = sourceMetricItems
            .GroupBy(item => AiTrafficSourceNameResolver.Resolve(item.Source))
            .Select(group => new { Provider = group.Key, TotalValue = AggregateAiTrafficSourceMetric(group, request.Metric) })
            .OrderByDescending(group => group.TotalValue)
            .ThenBy(group => group.Provider, StringComparer.Ordinal)
            .Take(request.Limit)
            .Select(group => group.Provider)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Keeps every raw source whose provider was chosen, passed through DistinctRawSourceNames.
        // This list feeds the source filter and the key of the trend report.
        IReadOnlyList<string> selectedSources = DistinctRawSourceNames(
            sourceMetricItems
                .Where(item => selectedProviders.Contains(AiTrafficSourceNameResolver.Resolve(item.Source)))
                .Select(item => item.Source));

        // Cached with a size of 262144 for the same lifetime, so later calls with this request
        // reuse the same source list.
        _cache.SetWithSize(cacheKey, selectedSources, 262144L, TimeSpan.FromSeconds(cacheDurationSeconds));

        return new(selectedSources, ToPropertyQuota(response.PropertyQuota));
    }

    /// <summary>
    /// Returns sessions per source along with the overall session total. The total aggregation
    /// is requested, so the caller can work out each source's share from Sessions divided by
    /// TotalSessions.
    /// </summary>
    private static async Task<GetAiTrafficSourceShareApiResults> GetAiTrafficSourceShareAsync(
        GetAiTrafficSourceShareApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var report = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "sessionSource" } },
            Metrics = { new Metric { Name = "sessions" } },
            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            MetricAggregations = { MetricAggregation.Total },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows,
            OrderBys =
            {
                CreateMetricOrderBy("sessions", desc: true),
                CreateDimensionOrderBy("sessionSource")
            }
        };

        var response = await RunReportAsync(client, report, cancellationToken).ConfigureAwait(false);

        // There is only one metric (sessions), so the first value of the first totals row is the
        // total session count across all matching sources. For example, if sources have 30 and
        // 10 sessions, TotalSessions is 40 and the first source's share is 0.75.
        return new GetAiTrafficSourceShareApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = [.. response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new AiTrafficSourceShareApiItem
                {
                    Source = row.DimensionValues[0].Value,
                    Sessions = ParseIntMetric(row.MetricValues[0].Value)
                })]
        };
    }

    /// <summary>
    /// Returns one page of landing pages with the source performance metrics. Paging uses
    /// request.Limit and request.Offset, and sorting by sessions or by landing page can go in
    /// either direction.
    /// </summary>
    private static async Task<GetAiTrafficTopPagesApiResults> GetAiTrafficTopPagesAsync(
        GetAiTrafficTopPagesApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var reportMetrics = CreateAiTrafficSourcePerformanceMetrics();
        // The dimension name is written as a literal here and must match the literal used in the
        // order-by expressions below. Otherwise the API rejects the ordering.
        var report = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "landingPage" } },
            MetricAggregations = { MetricAggregation.Total },
            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Limit = request.Limit,
            Offset = request.Offset
        };
        report.Metrics.AddRange(reportMetrics);
        var orderBys = report.OrderBys;
        // SortBy must be exactly one of the two supported strings, and the comparison is
        // case-sensitive. Any other value throws an ArgumentException inside the operation, which
        // the report executor turns into the failure result.
        orderBys.Add(request.SortBy switch
        {
            "sessions" => CreateMetricOrderBy("sessions", request.SortDesc),
            "landingPage" => CreateDimensionOrderBy("landingPage", request.SortDesc),
            _ => throw new ArgumentException(
                $"Unsupported AI traffic top pages sort field: {request.SortBy}",
                nameof(request.SortBy))
        });

        // When sorting by sessions, the landing page is added as a second key in the same
        // direction. Pages with equal sessions then keep a fixed order, so moving through pages
        // with Offset neither repeats nor skips rows.
        if (request.SortBy != "landingPage")
        {
            report.OrderBys.Add(CreateDimensionOrderBy("landingPage", request.SortDesc));
        }

        var response = await RunReportAsync(client, report, cancellationToken).ConfigureAwait(false);

        // RowCount gives the total number of matching rows, so the caller can tell how many pages
        // exist for the current Limit. For example, a RowCount of 45 with a limit of 20 means
        // offsets 0, 20 and 40.
        return new GetAiTrafficTopPagesApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            RowCount = response.RowCount,
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = [.. response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row =>
                {
                    var item = new AiTrafficTopPageApiItem
                    {
                        LandingPage = row.DimensionValues[0].Value
                    };
                    PopulateAiTrafficTopMetrics(item, row, reportMetrics);
                    return item;
                })]
        };
    }

    /// <summary>
    /// Ranks countries by sessions. Because the total aggregation is requested, the response also
    /// carries a totals row that sums every matching row, including rows beyond the returned page.
    /// </summary>
    private static async Task<GetAiTrafficTopCountriesApiResults> GetAiTrafficTopCountriesAsync(
        GetAiTrafficTopCountriesApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var reportMetrics = CreateAiTrafficSourcePerformanceMetrics();
        // MetricAggregation.Total is what makes response.Totals non-empty. The TotalSessions value
        // read below depends on it.
        var report = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "country" } },
            Metrics = { reportMetrics },
            MetricAggregations = { MetricAggregation.Total },
            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows,
            OrderBys =
            {
                CreateMetricOrderBy("sessions", desc: true),
                CreateDimensionOrderBy("country")
            }
        };

        var response = await RunReportAsync(client, report, cancellationToken).ConfigureAwait(false);

        // RowCount is the API's count of all rows that match the query, not the number returned.
        // It can exceed Items.Count when there are more countries than the limit allows.
        return new GetAiTrafficTopCountriesApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            RowCount = response.RowCount,
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = [.. response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row =>
                {
                    // PopulateAiTrafficTopMetrics is given the metric list the request was built
                    // from, so it can match row values to metrics in the same order.
                    var item = new AiTrafficTopCountryApiItem
                    {
                        Country = row.DimensionValues[0].Value
                    };
                    PopulateAiTrafficTopMetrics(item, row, reportMetrics);
                    return item;
                })]
        };
    }

    /// <summary>
    /// Runs a standard report. Every single-report method routes through this helper, while
    /// batch and realtime calls use the client directly. Each call goes through the property
    /// throttle. The Data API takes at most 10 metrics per report, so a longer metric list is split
    /// by SplitMetrics (the metrics sorted on are repeated in every part, so the parts page and
    /// sort alike) and the parts are merged back by MergeRunReportResponses.
    /// </summary>
    private static async Task<RunReportResponse> RunReportAsync(
        BetaAnalyticsDataClient client, RunReportRequest request, CancellationToken cancellationToken)
    {
        if (request.Metrics.Count <= MaxMetricsPerReport)
        {
            return await GoogleAnalyticsPropertyThrottle.RunAsync(request.Property, token => client.RunReportAsync(request, token), cancellationToken).ConfigureAwait(false);
        }

        var requiredMetricNames = request.OrderBys
            .Select(orderBy => orderBy.Metric?.MetricName)
            .Concat(GetMetricFilterFieldNames(request.MetricFilter))
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Cast<string>();
        var parts = SplitMetrics(request.Metrics, requiredMetricNames, MaxMetricsPerReport).Select(metrics =>
        {
            var part = request.Clone();
            part.Metrics.Clear();
            part.Metrics.AddRange(metrics);
            return GoogleAnalyticsPropertyThrottle.RunAsync(part.Property, token => client.RunReportAsync(part, token), cancellationToken);
        });
        var responses = await Task.WhenAll(parts).ConfigureAwait(false);

        return MergeRunReportResponses(responses, request.Metrics.Select(metric => metric.Name).ToList());
    }

    /// <summary>
    /// Sorts by a dimension's string value, ascending unless told otherwise. Alphanumeric
    /// ordering compares characters, so "10" sorts before "9", and numeric dimension values are
    /// not ordered by size.
    /// </summary>
    private static OrderBy CreateDimensionOrderBy(string dimensionName, bool desc = false)
    {
        return new OrderBy
        {
            Desc = desc,
            Dimension = new OrderBy.Types.DimensionOrderBy
            {
                DimensionName = dimensionName,
                OrderType = OrderBy.Types.DimensionOrderBy.Types.OrderType.Alphanumeric
            }
        };
    }

    /// <summary>
    /// Sorts by a metric's value. The direction must always be stated, and every report in this
    /// class ranks descending by its main metric.
    /// </summary>
    private static OrderBy CreateMetricOrderBy(string metricName, bool desc)
    {
        return new OrderBy
        {
            Desc = desc,
            Metric = new OrderBy.Types.MetricOrderBy
            {
                MetricName = metricName
            }
        };
    }
}
