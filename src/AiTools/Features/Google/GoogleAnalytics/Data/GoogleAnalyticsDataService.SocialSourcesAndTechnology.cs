/*
 * Answers editors' analytics queries about social traffic and visitor technology by checking each
 * request and then running Google Analytics Data API reports. Public methods reject bad input with
 * a localized failure before any network call. Otherwise they pass a report function, a cache key
 * and a failure message to ExecuteCachedReportAsync, or to ExecuteGoogleAnalyticsReportAsync when
 * no key is used. Private static overloads with the same names build RunReportRequest objects, run
 * them and turn the rows into result items, filling in trend periods that have no data. The social
 * source selection reads and writes the same memory cache entry, under the same per-key lock, as
 * the by-network totals report.
 */
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Microsoft.Extensions.Caching.Memory;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Picks the raw session source strings that belong to the top `limit` social networks, ranked
    /// by `metric` over the trend's date range. If two raw sources resolve to one network name,
    /// their values are added together, and both raw names are returned when that network makes the
    /// cut.
    /// </summary>
    private async Task<SocialTrafficSourceSelection> GetTopSocialSourcesAsync(
        GetSocialTrafficTrendApiRequest request, string metric, int limit, BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // Only the filtering fields are copied, so these totals are keyed and fetched exactly like
        // a by-network report for the same site, stream, country and range.
        var totalsRequest = new GetSocialTrafficByNetworkApiRequest
        {
            SiteMappingId = request.SiteMappingId, UserId = request.UserId, Email = request.Email,
            PropertyId = request.PropertyId, DataStreamId = request.DataStreamId, CountryId = request.CountryId,
            DateRange = request.DateRange
        };
        // This must run before the key is created, because the key is derived from totalsRequest,
        // and a key built without the dashboard's cache generation would point at a different
        // entry.
        _cacheKeyHelper.CopyDashboardCacheGeneration(request, totalsRequest);
        var cacheKey = _cacheKeyHelper.CreateSocialTrafficByNetworkCacheKey(totalsRequest);

        GetSocialTrafficByNetworkApiResults totals;
        if (_cache.Get(cacheKey) is GetSocialTrafficByNetworkApiResults cached)
        {
            // A cached result spent no quota in this call, so its quota is cleared rather than
            // reported again.
            totals = cached with { PropertyQuota = null };
        }
        else
        {
            // The cache is checked again inside the per-key lock. Callers that waited on the lock
            // then reuse the first caller's stored result instead of each calling the API.
            using (await GoogleAnalyticsCacheLock.AcquireAsync(cacheKey, cancellationToken))
            {
                if (_cache.Get(cacheKey) is GetSocialTrafficByNetworkApiResults recached)
                {
                    totals = recached with { PropertyQuota = null };
                }
                else
                {
                    // 86400 seconds is one day; it is passed to the helper, which returns the
                    // duration actually applied to the entry.
                    var cacheDurationSeconds =
                        await GetCacheDurationSecondsAsync(totalsRequest, GoogleAnalyticsConstants.DataApi.CacheDurationSeconds, cancellationToken);
                    totals = await GetSocialTrafficByNetworkAsync(totalsRequest, client, cancellationToken);
                    // The entry is stored with a size of 262144 and the computed duration, and
                    // later callers with the same key read it from the cache instead of calling
                    // the API.
                    _cache.SetWithSize(cacheKey, totals, 262144L, TimeSpan.FromSeconds(cacheDurationSeconds));
                }
            }
        }

        // The items are materialized because they are enumerated twice, once to rank networks and
        // once to collect their raw sources.
        var networkItems = totals.Items.ToList();

        // Ties on value are broken by network name, ignoring case, so the cut is deterministic.
        // For example, with limit 2 and A=50, B=50, C=30, the result is A and B. The
        // case-insensitive set then matches resolved names whatever their casing.
        var topNetworks = new HashSet<string>(
            networkItems
                .GroupBy(item => SocialNetworkNameResolver.Resolve(item.Source))
                .Select(group => new
                {
                    Network = group.Key, Value = AggregateSocialTrafficMetric(group, metric)
                })
                .OrderByDescending(item => item.Value)
                .ThenBy(item => item.Network, StringComparer.OrdinalIgnoreCase)
                .Take(limit)
                .Select(item => item.Network),
            StringComparer.OrdinalIgnoreCase);

        // This query is lazy and only runs inside DistinctRawSourceNames.
        var networkSources = networkItems
            .Where(item => topNetworks.Contains(SocialNetworkNameResolver.Resolve(item.Source)))
            .Select(item => item.Source);

        return new SocialTrafficSourceSelection(DistinctRawSourceNames(networkSources), totals.PropertyQuota);
    }

    /// <summary>
    /// An ordinal comparison keeps raw names that differ only in case as separate entries. LINQ's
    /// Distinct keeps the order of first occurrence, and empty input gives an empty list.
    /// </summary>
    internal static IReadOnlyList<string> DistinctRawSourceNames(IEnumerable<string> sources) =>
        sources.Distinct(StringComparer.Ordinal).ToList();

    /// <summary>
    /// The result is the base stream and country filter ANDed with an OR of the two social channel
    /// groups. A session matches when it passes the base filter and is in either Organic Social or
    /// Paid Social.
    /// </summary>
    private static FilterExpression CreateSocialTrafficDimensionFilter(string dataStreamId, string countryId) =>
        new()
        {
            AndGroup = new FilterExpressionList
            {
                Expressions =
                {
                    CreateDimensionFilter(dataStreamId, countryId),
                    new FilterExpression
                    {
                        OrGroup = new FilterExpressionList
                        {
                            Expressions =
                            {
                                CreateChannelGroupFilter("Organic Social"), CreateChannelGroupFilter("Paid Social")
                            }
                        }
                    }
                }
            }
        };

    /// <summary>
    /// Adds one exact-name sessionSource term per raw source and ORs them, so a row matching any
    /// listed source passes.
    /// </summary>
    private static FilterExpression CreateSocialSourceFilter(IEnumerable<string> sources)
    {
        var filter = new FilterExpression { OrGroup = new FilterExpressionList() };

        filter.OrGroup.Expressions.AddRange(sources.Select(source =>
            CreateStringDimensionFilter("sessionSource", source, true)));

        return filter;
    }

    /// <summary>
    /// Limit must be at least 1, Offset at least 0, and Dimension inside the
    /// Browser..ScreenResolution range. This rejects values cast from integers outside the enum's
    /// range. This path goes through ExecuteGoogleAnalyticsReportAsync and builds no cache key
    /// here.
    /// </summary>
    public async Task<Result<GetTechnologyPerformanceApiResults>> GetTechnologyPerformanceAsync(
        GetTechnologyPerformanceApiRequest request, CancellationToken cancellationToken)
    {
        if (request.Limit <= 0 || request.Offset < 0 ||
            request.Dimension is < TechnologyPerformanceDimension.Browser or >
            TechnologyPerformanceDimension.ScreenResolution)
            return Result<GetTechnologyPerformanceApiResults>.Failure(
                _localizationService.Translate(() =>
                    LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance));

        return await ExecuteGoogleAnalyticsReportAsync(
            request,
            (client, token) => GetTechnologyPerformanceAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
            cancellationToken);
    }

    /// <summary>
    /// Accepts only one request shape: screen resolution, limit 1, offset 0, sorted by sessions
    /// descending, which is the single top resolution by sessions. It reuses the general
    /// performance report function but caches the result for a day under its own key.
    /// </summary>
    public async Task<Result<GetTechnologyPerformanceApiResults>> GetTopScreenResolutionAsync(
        GetTechnologyPerformanceApiRequest request, CancellationToken cancellationToken)
    {
        if (request.Dimension != TechnologyPerformanceDimension.ScreenResolution || request.Limit != 1 ||
            request.Offset != 0 || request.SortBy != "sessions" || !request.SortDesc)
        {
            return Result<GetTechnologyPerformanceApiResults>.Failure(
                _localizationService.Translate(() =>
                    LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance));
        }

        var cacheKey = _cacheKeyHelper.CreateTopScreenResolutionCacheKey(request);
        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetTechnologyPerformanceAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTopScreenResolutionTrendApiResults>> GetTopScreenResolutionTrendAsync(
        GetTopScreenResolutionTrendApiRequest request, CancellationToken cancellationToken)
    {
        // The resolution becomes an exact-match filter value, so a blank one is rejected before
        // any key or call is made.
        if (string.IsNullOrWhiteSpace(request.Resolution))
        {
            return Result<GetTopScreenResolutionTrendApiResults>.Failure(
                _localizationService.Translate(() =>
                    LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance));
        }

        var cacheKey = _cacheKeyHelper.CreateTopScreenResolutionTrendCacheKey(request);
        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetTopScreenResolutionTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTechnologyDeviceOverviewApiResults>> GetTechnologyDeviceOverviewAsync(
        GetTechnologyDeviceOverviewApiRequest request, CancellationToken cancellationToken)
    {
        // DateRanges is materialized once, so the emptiness check, the cache key and the report
        // builders all see the same ranges. A lazy sequence is then not enumerated more than once.
        request.DateRanges = request.DateRanges.ToList();
        if (!request.DateRanges.Any())
        {
            return Result<GetTechnologyDeviceOverviewApiResults>.Failure(
                _localizationService.Translate(() =>
                    LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview));
        }

        var cacheKey = _cacheKeyHelper.CreateTechnologyDeviceOverviewCacheKey(request);
        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetTechnologyDeviceOverviewAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTechnologyBrowserOverviewApiResults>> GetTechnologyBrowserOverviewAsync(
        GetTechnologyBrowserOverviewApiRequest request, CancellationToken cancellationToken)
    {
        // DateRanges is materialized for the same reason as in the device overview; an empty list
        // returns the localized failure.
        request.DateRanges = request.DateRanges.ToList();
        if (!request.DateRanges.Any())
        {
            return Result<GetTechnologyBrowserOverviewApiResults>.Failure(
                _localizationService.Translate(() =>
                    LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview));
        }

        var cacheKey = _cacheKeyHelper.CreateTechnologyBrowserOverviewCacheKey(request);
        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetTechnologyBrowserOverviewAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public async Task<Result<GetTechnologyBrowserOverviewTrendApiResults>> GetTechnologyBrowserOverviewTrendAsync(
        GetTechnologyBrowserOverviewTrendApiRequest request, CancellationToken cancellationToken)
    {
        // No input check is made here; the request goes straight to the cached executor with a
        // one-day duration.
        var cacheKey = _cacheKeyHelper.CreateTechnologyBrowserOverviewTrendCacheKey(request);
        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetTechnologyBrowserOverviewTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverviewTrend,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// Runs one report with one row per period, giving sessions for the requested resolution under
    /// the base stream and country filter. Rows with no dimension or metric value are skipped. The
    /// trend is then padded over the full date range.
    /// </summary>
    private static async Task<GetTopScreenResolutionTrendApiResults> GetTopScreenResolutionTrendAsync(
        GetTopScreenResolutionTrendApiRequest request, BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);

        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = periodDimension } },
            DimensionFilter = CombineDimensionFilters(
                CreateDimensionFilter(request.DataStreamId, request.CountryId),
                CreateStringDimensionFilter("screenResolution", request.Resolution, true)),
            DateRanges = { request.DateRange },
            Metrics = { new Metric { Name = "sessions" } }
        };
        // Periods are ordered by numeric value, ascending, so the trend runs from earliest to
        // latest.
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));

        var response = await RunReportAsync(client, reportRequest, cancellationToken);

        var items = response.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .Select(row => new TopScreenResolutionTrendApiItem
            {
                DateRange = GetTrendDateRange(row.DimensionValues[0].Value, request.PeriodType),
                Date = GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType),
                Sessions = ParseIntMetric(row.MetricValues[0].Value)
            });

        // Periods in the range with no row get a placeholder that carries only the period range
        // and start date. Its Sessions keeps the type's default value.
        return new GetTopScreenResolutionTrendApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(request.DateRange.StartDate,
                request.DateRange.EndDate, request.PeriodType, items,
                item => item.Date, period => new TopScreenResolutionTrendApiItem
                {
                    DateRange = period, Date = period.FromDate
                })
        };
    }

    /// <summary>
    /// Builds two reports with one shared metrics array. The first gives totals per device category
    /// for every requested date range. The second gives a per-period, per-device trend over
    /// TrendDateRange. Because the array is shared, the item builders can read metric values by the
    /// same positions in both.
    /// </summary>
    private static async Task<GetTechnologyDeviceOverviewApiResults> GetTechnologyDeviceOverviewAsync(
        GetTechnologyDeviceOverviewApiRequest request, BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);

        // These are two independent API calls — run them concurrently
        var metrics = CreateTrafficPerformanceMetrics();

        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "deviceCategory" } },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRanges },
            Metrics = { metrics }
        };

        var trendRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension { Name = periodDimension },
                new Dimension { Name = "deviceCategory" }
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.TrendDateRange },
            Metrics = { metrics }
        };
        trendRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));
        trendRequest.OrderBys.Add(CreateDimensionOrderBy("deviceCategory", false));

        // Start both tasks before awaiting either — they execute in parallel
        var reportTask = RunReportAsync(client, reportRequest, cancellationToken);
        var trendTask = RunReportAsync(client, trendRequest, cancellationToken);
        // WhenAll throws if either call fails. After it returns, both tasks are complete, so the
        // two awaits below only unwrap their results.
        await Task.WhenAll(reportTask, trendTask);

        var report = await reportTask;
        var trendResponse = await trendTask;

        // The quotas from both calls are merged, because this result covers two API requests.
        return new GetTechnologyDeviceOverviewApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(report.PropertyQuota),
                ToPropertyQuota(trendResponse.PropertyQuota)),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = request.DateRanges.Select(dateRange =>
                CreateTechnologyDeviceOverviewItem(report.Rows, dateRange.Name)).ToList(),
            Trend = GoogleAnalyticsPeriodHelper.FillMissingPeriods(request.TrendDateRange.StartDate,
                request.TrendDateRange.EndDate, request.PeriodType, trendResponse.Rows
                    .Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > 0)
                    .GroupBy(row =>
                        GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType))
                    .OrderBy(group => group.Key)
                    .Select(group =>
                        CreateTechnologyDeviceOverviewTrendItem(group, group.Key, request.PeriodType)),
                item => item.Date,
                period =>
                    CreateTechnologyDeviceOverviewTrendItem(Array.Empty<Row>(), period.FromDate,
                        request.PeriodType))
        };
    }

    /// <summary>
    /// Runs a single report per browser across all requested date ranges, using the same traffic
    /// metrics as the device overview.
    /// </summary>
    private static async Task<GetTechnologyBrowserOverviewApiResults> GetTechnologyBrowserOverviewAsync(
        GetTechnologyBrowserOverviewApiRequest request, BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var browserMetrics = CreateTrafficPerformanceMetrics();

        var browserReportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "browser" } },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRanges },
            Metrics = { browserMetrics }
        };

        var report = await RunReportAsync(client, browserReportRequest, cancellationToken);

        return new GetTechnologyBrowserOverviewApiResults
        {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = request.DateRanges.Select(dateRange => new TechnologyBrowserOverviewApiItem
            {
                DateRangeName = dateRange.Name,
                Browsers = CreateTechnologyBrowserMetrics(report.Rows, dateRange.Name, browserMetrics.Length).ToList()
            }).ToList()
        };
    }
}
