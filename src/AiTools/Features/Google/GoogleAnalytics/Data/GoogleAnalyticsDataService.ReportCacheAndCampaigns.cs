/*
 * Runs Google Analytics 4 Data API reports for a property and shapes the responses into result
 * objects: a per-page audience breakdown and campaign KPI, trend and performance reports. The
 * public campaign methods check their input, then either go through ExecuteCachedReportAsync or
 * call ExecuteGoogleAnalyticsReportAsync directly. The cached path checks the memory cache, takes
 * a per-key gate and checks again, then runs the report. It stores the result with a size chosen
 * from the result type and a lifetime from GetCacheDurationSecondsAsync, which depends on the
 * property's reporting time zone. The breakdown runs a pivot report and a totals report at the
 * same time and merges their quotas.
 */
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;
using Microsoft.Extensions.Caching.Memory;
using System.Globalization;
using System.Linq.Expressions;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService
{
    /// <summary>
    /// Builds one pivot report that splits active users by the requested audience dimension and by
    /// date range. It also builds one plain report for per-range totals. Both use the same page
    /// filter, and the rows are folded into one item per dimension value with current and previous
    /// counts.
    /// </summary>
    private static async Task<GetPageAudienceBreakdownApiResults> RunPageAudienceBreakdownAsync(
        GetPageAudienceBreakdownApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The return value is ignored and only the list is used. "city" becomes two names, city
        // then cityId, and any other allowed dimension becomes a single name.
        TryGetAudienceBreakdownDimensions(request.Dimension, out var dimensionNames);
        var dateRanges = request.DateRanges.ToList();
        // The range named "current" (any case) is preferred, otherwise the last range. An empty
        // DateRanges makes Last throw, so at least one range is required.
        var currentDateRange = dateRanges.FirstOrDefault(dateRange =>
            string.Equals(dateRange.Name, "current", StringComparison.OrdinalIgnoreCase))
            ?? dateRanges.Last();
        var previousDateRange = dateRanges.FirstOrDefault(dateRange =>
            string.Equals(dateRange.Name, "previous", StringComparison.OrdinalIgnoreCase));

        var audiencePivot = new Pivot
        {
            Limit = request.Limit
        };
        audiencePivot.FieldNames.AddRange(dimensionNames);

        // Sorting by activeUsers orders the pivot by the current period's activeUsers column,
        // selected through the date-range dimension. Any other SortBy value orders by the first
        // dimension's value.
        if (string.Equals(request.SortBy, "activeUsers", StringComparison.OrdinalIgnoreCase))
        {
            audiencePivot.OrderBys.Add(new OrderBy
            {
                Pivot = new OrderBy.Types.PivotOrderBy
                {
                    MetricName = "activeUsers",
                    PivotSelections =
                    {
                        new OrderBy.Types.PivotOrderBy.Types.PivotSelection
                        {
                            DimensionName = DateRangeDimensionName,
                            DimensionValue = currentDateRange.Name
                        }
                    }
                },
                Desc = request.SortDesc
            });
        }
        else
        {
            audiencePivot.OrderBys.Add(CreateDimensionOrderBy(dimensionNames[0], request.SortDesc));
        }

        // Adds ascending order-bys for the remaining dimensions as tie-breakers, skipping any
        // dimension that is already ordered. For "city" sorted by name this yields city
        // (SortDesc), then cityId ascending.
        foreach (var dimensionName in dimensionNames)
        {
            if (audiencePivot.OrderBys.Any(orderBy => string.Equals(orderBy.Dimension?.DimensionName, dimensionName, StringComparison.Ordinal)))
            {
                continue;
            }

            audiencePivot.OrderBys.Add(CreateDimensionOrderBy(dimensionName, false));
        }

        // The second pivot spreads the counts across the date-range dimension. Its limit equals
        // the number of ranges, so every period gets its own column.
        var totalsPivot = new Pivot
        {
            Limit = dateRanges.Count
        };
        totalsPivot.FieldNames.Add(DateRangeDimensionName);

        var pivotRequest = new RunPivotReportRequest
        {
            Property = ToProperty(request.PropertyId),
            DateRanges = { dateRanges },
            DimensionFilter = CreatePageAudienceDimensionFilter(request),
            ReturnPropertyQuota = true
        };

        // Every pivot field name must also be listed as a request dimension. The set adds the
        // page, stream and optional country and host dimensions and drops duplicates.
        var requiredDimensions = new HashSet<string>(dimensionNames, StringComparer.Ordinal)
        {
            "streamId",
            "pagePath"
        };

        if (!string.IsNullOrWhiteSpace(request.CountryId))
        {
            requiredDimensions.Add("countryId");
        }

        if (!string.IsNullOrWhiteSpace(request.HostName))
        {
            requiredDimensions.Add("hostName");
        }

        pivotRequest.Dimensions.AddRange(requiredDimensions.Select(name => new Dimension { Name = name }));
        pivotRequest.Metrics.Add(new Metric { Name = "activeUsers" });
        pivotRequest.Pivots.Add(audiencePivot);
        pivotRequest.Pivots.Add(totalsPivot);

        // A report with no dimensions gives the overall active users per range for the same
        // filter, independent of the pivot's limit.
        var totalsReportRequest = CreateReportRequest(
            request.PropertyId,
            Array.Empty<string>(),
            [new Metric { Name = "activeUsers" }],
            CreatePageAudienceDimensionFilter(request),
            dateRanges);
        totalsReportRequest.ReturnPropertyQuota = true;

        // Both calls are started before either is awaited, so they run at the same time. The pivot
        // call goes through the per-property throttle. If either call fails, the exception
        // surfaces from WhenAll.
        var pivotReportTask = GoogleAnalyticsPropertyThrottle.RunAsync(
            pivotRequest.Property,
            token => client.RunPivotReportAsync(pivotRequest, token),
            cancellationToken);
        var totalsReportTask = RunReportAsync(client, totalsReportRequest, cancellationToken);

        await Task.WhenAll(pivotReportTask, totalsReportTask);

        var report = await pivotReportTask;
        var totalsReport = await totalsReportTask;
        // Keyed by the first two dimension values, so rows for the same value in different date
        // ranges merge. For example, rows (A, 1, current)=120 and (A, 1, previous)=90 become one
        // item with Current 120 and Previous 90.
        var breakdownItems = new Dictionary<(string SourceDimensionValue, string CountryName), PageAudienceBreakdownApiItem>();

        // Each row must carry all breakdown dimension values plus the date-range value that
        // follows them, and at least one metric.
        foreach (var row in report.Rows.Where(row => row.DimensionValues.Count >= dimensionNames.Count + 1 && row.MetricValues.Count > 0))
        {
            var dimensionValues = row.DimensionValues
                .Take(dimensionNames.Count)
                .Select(value => value.Value)
                .ToArray();
            var sourceDimensionValue = dimensionValues[0];
            // For a single-dimension breakdown this is null, so the key is (value, null).
            var countryName = dimensionValues.ElementAtOrDefault(1);
            var dateRangeName = row.DimensionValues[dimensionNames.Count].Value;

            var breakdownKey = (sourceDimensionValue, countryName);
            if (!breakdownItems.TryGetValue(breakdownKey, out var breakdownItem))
            {
                breakdownItem = new PageAudienceBreakdownApiItem
                {
                    DimensionValues = dimensionValues
                };
                breakdownItems.Add(breakdownKey, breakdownItem);
            }

            var activeUsers = ParseLongMetric(row.MetricValues[0].Value);
            // Rows from a range that is neither current nor previous still create the item but
            // leave both counts unset.
            if (string.Equals(dateRangeName, currentDateRange.Name, StringComparison.OrdinalIgnoreCase))
            {
                breakdownItem.CurrentActiveUsers = activeUsers;
            }
            else if (previousDateRange != null && string.Equals(dateRangeName, previousDateRange.Name, StringComparison.OrdinalIgnoreCase))
            {
                breakdownItem.PreviousActiveUsers = activeUsers;
            }
        }

        // The totals rows carry the date-range name as their first dimension value. Rows without
        // any dimension value are skipped.
        var totals = totalsReport.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .Select(row => new PageAudienceMetricsApiItem
            {
                DateRangeName = row.DimensionValues[0].Value,
                ActiveUsers = ParseLongMetric(row.MetricValues[0].Value)
            })
            .ToList();

        // The quota is merged from the pivot and totals responses, since both calls consume it.
        return new GetPageAudienceBreakdownApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                ToPropertyQuota(report.PropertyQuota),
                ToPropertyQuota(totalsReport.PropertyQuota)),
            Items = breakdownItems.Values.ToList(),
            Totals = totals
        };
    }

    /// <summary>
    /// Overview and breakdown requests share the same filter fields and are passed to the same
    /// builder.
    /// </summary>
    private static FilterExpression CreatePageAudienceDimensionFilter(GetPageAudienceOverviewApiRequest request)
    {
        return CreatePageAudienceDimensionFilter(
            request.DataStreamId,
            request.CountryId,
            request.PagePath,
            request.HostName);
    }

    private static FilterExpression CreatePageAudienceDimensionFilter(GetPageAudienceBreakdownApiRequest request)
    {
        return CreatePageAudienceDimensionFilter(
            request.DataStreamId,
            request.CountryId,
            request.PagePath,
            request.HostName);
    }

    /// <summary>
    /// Combines the stream/country filter and the page-path filter. A host-name filter is added
    /// only when hostName is not blank.
    /// </summary>
    private static FilterExpression CreatePageAudienceDimensionFilter(
        string dataStreamId,
        string countryId,
        string pagePath,
        string hostName)
    {
        var filter = CombineDimensionFilters(
            CreateDimensionFilter(dataStreamId, countryId),
            CreatePagePathFilter(pagePath));

        if (!string.IsNullOrWhiteSpace(hostName))
        {
            filter = CombineDimensionFilters(
                filter,
                CreateStringDimensionFilter("hostName", hostName, false));
        }

        return filter;
    }

    /// <summary>
    /// "city" is matched exactly (ordinal, case-sensitive). Other values must appear in the allowed
    /// audience-breakdown list, and an unknown value gives an empty list and false.
    /// </summary>
    private static bool TryGetAudienceBreakdownDimensions(string dimension, out IReadOnlyList<string> dimensions)
    {
        if (string.Equals(dimension, "city", StringComparison.Ordinal))
        {
            dimensions = ["city", "cityId"];
        }
        else
        {
            dimensions = GoogleAnalyticsConstants.Dimensions
                       .AudienceBreakdownDimensions
                       .Contains(dimension, StringComparer.Ordinal)
                ? [dimension]
                : [];
        }

        return dimensions.Count > 0;
    }

    /// <summary>
    /// Null, blank, decimal (for example "12.5") or out-of-range text all give 0 instead of
    /// throwing.
    /// </summary>
    private static long ParseLongMetric(string value)
    {
        return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue)
            ? parsedValue
            : 0;
    }

    /// <summary>
    /// Uses double-checked caching, with a plain lookup, then a per-key gate, then a second lookup.
    /// Concurrent callers for the same key therefore wait for the first one and reuse its stored
    /// result instead of calling the API again. A cache hit returns a shallow copy with
    /// PropertyQuota cleared, because no quota was consumed. The default lifetime is 86400 seconds
    /// (one day), and GetCacheDurationSecondsAsync may shorten it.
    /// </summary>
    private async Task<Result<T>> ExecuteCachedReportAsync<T>(
        GetGoogleAnalyticsPropertyApiRequest request,
        string cacheKey,
        Func<BetaAnalyticsDataClient, CancellationToken, Task<T>> operation,
        Expression<Func<string>> failureMessage,
        CancellationToken cancellationToken,
        int cacheDurationSeconds = GoogleAnalyticsConstants.DataApi.CacheDurationSeconds)
        where T : GoogleAnalyticsDataApiResults
    {
        if (_cache.Get(cacheKey) is T cachedResult)
        {
            // `with` on the base-typed value clones the runtime type, so the cast back to T
            // succeeds. Clearing the quota on the copy leaves the cached instance untouched.
            var cachedResultCopy = (T)((GoogleAnalyticsDataApiResults)cachedResult with { });
            cachedResultCopy.PropertyQuota = null;
            return Result<T>.Success(cachedResultCopy);
        }

        using var reportGate = await GoogleAnalyticsCacheLock.AcquireAsync(cacheKey, cancellationToken);
        
        if (_cache.Get(cacheKey) is T locallyCachedResult)
        {
            var locallyCachedResultCopy = (T)((GoogleAnalyticsDataApiResults)locallyCachedResult with { });
            locallyCachedResultCopy.PropertyQuota = null;
            return Result<T>.Success(locallyCachedResultCopy);
        }

        // The lifetime is worked out only on a miss and after the gate is held, so only the caller
        // that runs the report may look up the time zone.
        var effectiveCacheDurationSeconds = await GetCacheDurationSecondsAsync(
            request,
            cacheDurationSeconds,
            cancellationToken);

        return await ExecuteGoogleAnalyticsReportAsync(
            request,
            operation,
            failureMessage,
            cancellationToken,
            result => _cache.SetWithSize(
                cacheKey,
                result,
                GetReportCacheSizeKilobytes<T>(),
                TimeSpan.FromSeconds(effectiveCacheDurationSeconds)));
    }

    /// <summary>
    /// Picks the cache entry size in kilobytes by matching the result type's name. Small summaries
    /// get 256, realtime results 128, top-N and breakdown lists 1024, and trends 131072. Cohorts
    /// and share/distribution results get 262144, and any unlisted type falls back to 524288. For
    /// example, GetPageAudienceBreakdownApiResults maps to 1024.
    /// </summary>
    private static long GetReportCacheSizeKilobytes<T>()
        where T : GoogleAnalyticsDataApiResults
    {
        return typeof(T).Name switch
        {
            nameof(GetAiTrafficOverviewApiResults) or
            nameof(GetRetentionOverviewApiResults) or
            nameof(GetGeographicCoverageApiResults) or
            nameof(GetPageAudienceOverviewApiResults) or
            nameof(GetPageDeviceCategoriesApiResults) or
            nameof(GetSocialTrafficByDeviceApiResults) or
            nameof(GetSocialTrafficApiResults) or
            nameof(GetSocialTrafficOverviewApiResults) or
            nameof(GetCampaignKpisApiResults) or
            nameof(GetDemographicOverviewApiResults) or
            nameof(GetLandingPageOverviewApiResults) or
            nameof(GetPageContentOverviewApiResults) or
            nameof(GetDemographicDistributionApiResults) or
            nameof(GetTrafficTimeDistributionApiResults) or
            nameof(GetDemographicPerformanceApiResults) or
            nameof(GetEventOverviewApiResults) or
            nameof(GetGeographicLocationAcquisitionMixApiResults) or
            nameof(GetTrafficAcquisitionConversionRateApiResults) or
            nameof(GetGeographicLocationDevicePerformanceApiResults) or
            nameof(GetRetentionUserMixOverviewApiResults) or
            nameof(GetTechnologyDeviceOverviewApiResults) or
            nameof(GetTechnologyBrowserOverviewApiResults) or
            nameof(GetTrafficAcquisitionOverviewApiResults)
                => 256,
            nameof(GetAiTrafficTopPagesApiResults) or
            nameof(GetTopSearchEnginesApiResults) or
            nameof(GetTrafficAcquisitionChannelPerformanceApiResults) or
            nameof(GetTrafficAcquisitionSourceMediumDistributionApiResults) or
            nameof(GetTrafficAcquisitionSourceMediumPerformanceApiResults) or
            nameof(GetAiTrafficTopCountriesApiResults) or
            nameof(GetTopSocialCampaignsApiResults) or
            nameof(GetTopSocialLandingPagesApiResults) or
            nameof(GetTopReferrersApiResults) or
            nameof(GetCampaignPerformanceApiResults) or
            nameof(GetKeyEventContributionApiResults) or
            nameof(GetLandingPageDistributionApiResults) or
            nameof(GetLandingPagePerformanceApiResults) or
            nameof(GetPageAudienceBreakdownApiResults) or
            nameof(GetPageContentEventBreakdownApiResults) or
            nameof(GetTechnologyPerformanceApiResults) or
            nameof(GetEventBreakdownApiResults) or
            nameof(GetTrafficSourcesApiResults) or
            nameof(GetEventPerformanceApiResults) or
            nameof(GetGeographicLocationPerformanceApiResults)
                => 1024,
            nameof(GetRealtimeBreakdownApiResults) or
            nameof(GetPageRealtimeTrendApiResults) or
            nameof(GetRealtimeStatisticsApiResults) or
            nameof(GetRealtimeTrafficApiResults) or
            nameof(GetPageRealtimeOverviewApiResults) or
            nameof(GetPageRealtimeBreakdownApiResults)
                => 128,
            nameof(GetSocialTrafficTrendApiResults)
                => 4096,
            nameof(GetCampaignKpisTrendApiResults) or
            nameof(GetCampaignSessionsTrendApiResults) or
            nameof(GetAiTrafficSourceTrendApiResults) or
            nameof(GetAiTrafficOverviewTrendApiResults) or
            nameof(GetRetentionOverviewTrendApiResults) or
            nameof(GetRetentionUserMixTrendApiResults) or
            nameof(GetGeographicLocationDetailOverviewApiResults) or
            nameof(GetDemographicOverviewTrendApiResults) or
            nameof(GetLandingPageOverviewTrendApiResults) or
            nameof(GetTopScreenResolutionTrendApiResults) or
            nameof(GetSocialTrafficOverviewTrendApiResults) or
            nameof(GetDemographicTrendApiResults) or
            nameof(GetLandingPageTrendApiResults) or
            nameof(GetPageContentTrendApiResults) or
            nameof(GetTechnologyBrowserOverviewTrendApiResults) or
            nameof(GetTrafficAcquisitionChannelOverviewTrendApiResults) or
            nameof(GetTrafficAcquisitionOverviewTrendApiResults) or
            nameof(GetTrafficAcquisitionSourceMediumOverviewTrendApiResults) or
            nameof(GetEventOverviewTrendApiResults)
                => 131072,
            nameof(GetRetentionCohortApiResults) or
            nameof(GetAiTrafficSourceShareApiResults) or
            nameof(GetTrafficAcquisitionTrendApiResults) or
            nameof(GetGeographicDistributionApiResults) or
            nameof(GetSocialTrafficByNetworkApiResults) or
            nameof(GetPageTopEventsApiResults) or
            nameof(GetFirstUserSourcesApiResults)
                => 262144,
            _ => 524288
        };
    }

    /// <summary>
    /// Requests without a date range keep the default lifetime. Requests with search text are timed
    /// in UTC without looking up the property. All others use the property's mapped reporting time
    /// zone. Any failure to get or resolve that zone caps the lifetime at 1800 seconds: a default
    /// of 86400 becomes 1800, while a default of 600 stays 600.
    /// </summary>
    private async Task<int> GetCacheDurationSecondsAsync(
        GetGoogleAnalyticsPropertyApiRequest request,
        int defaultCacheDurationSeconds,
        CancellationToken cancellationToken)
    {
        if (!Ga4ReportCacheDurationHelper.HasDateRange(request))
        {
            return defaultCacheDurationSeconds;
        }

        if (Ga4ReportCacheDurationHelper.HasSearchText(request))
        {
            return Ga4ReportCacheDurationHelper.GetCacheDurationSeconds(
                request,
                reportingTimeZone: TimeZoneInfo.Utc,
                now: DateTimeOffset.UtcNow,
                defaultCacheDurationSeconds);
        }

        string propertyTimeZone;
        try
        {
            propertyTimeZone = await _adminService.GetMappedPropertyTimeZoneAsync(
                request.UserId,
                request.Email,
                request.PropertyId,
                cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so a cancelled call is not turned into a shortened cache
            // lifetime.
            throw;
        }
        catch (Exception)
        {
            return Math.Min(defaultCacheDurationSeconds, 1800);
        }

        if (string.IsNullOrWhiteSpace(propertyTimeZone))
        {
            return Math.Min(defaultCacheDurationSeconds, 1800);
        }

        TimeZoneInfo reportingTimeZone;
        try
        {
            reportingTimeZone = Ga4ReportingDateRangeHelper.ResolveReportingTimeZone(propertyTimeZone);
        }
        catch (InvalidOperationException)
        {
            return Math.Min(defaultCacheDurationSeconds, 1800);
        }

        return Ga4ReportCacheDurationHelper.GetCacheDurationSeconds(
            request,
            reportingTimeZone,
            now: DateTimeOffset.UtcNow,
            defaultCacheDurationSeconds);
    }

    /// <summary>
    /// DateRanges is materialized once, so the emptiness check, the cache key and the report
    /// request all see the same list. With no ranges the call fails with a localized message and
    /// never reaches the API.
    /// </summary>
    public async Task<Result<GetCampaignKpisApiResults>> GetCampaignOverviewAsync(
        GetCampaignKpisApiRequest request,
        CancellationToken cancellationToken)
    {
        request.DateRanges = request.DateRanges.ToList();
        if (!request.DateRanges.Any())
        {
            return Result<GetCampaignKpisApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetCampaignKpis));
        }

        var cacheKey = _cacheKeyHelper.CreateCampaignKpisCacheKey(request);
        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetCampaignOverviewAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetCampaignKpis,
            cancellationToken);
    }

    /// <summary>
    /// Unlike the other campaign entry points, this one does no validation before building the
    /// cache key.
    /// </summary>
    public async Task<Result<GetCampaignKpisTrendApiResults>> GetCampaignOverviewTrendAsync(
        GetCampaignKpisTrendApiRequest request,
        CancellationToken cancellationToken)
    {
        var cacheKey = _cacheKeyHelper.CreateCampaignKpisTrendCacheKey(request);

        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetCampaignOverviewTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetCampaignKpisTrend,
            cancellationToken);
    }

    public async Task<Result<GetCampaignSessionsTrendApiResults>> GetCampaignSessionsTrendAsync(
        GetCampaignSessionsTrendApiRequest request,
        CancellationToken cancellationToken)
    {
        // A non-positive limit fails immediately with the localized message, before any cache or
        // API work.
        if (request.Limit <= 0)
        {
            return Result<GetCampaignSessionsTrendApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetCampaignSessionsTrend));
        }

        var cacheKey = _cacheKeyHelper.CreateCampaignSessionsTrendCacheKey(request);

        return await ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => GetCampaignSessionsTrendAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetCampaignSessionsTrend,
            cancellationToken);
    }

    public async Task<Result<GetCampaignPerformanceApiResults>> GetCampaignPerformanceAsync(
        GetCampaignPerformanceApiRequest request,
        CancellationToken cancellationToken)
    {
        if (request.Limit <= 0)
        {
            return Result<GetCampaignPerformanceApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetCampaignPerformance));
        }

        // Campaign performance is not cached. It goes straight to the report executor and filters
        // on sessionCampaignName.
        return await ExecuteGoogleAnalyticsReportAsync(
            request,
            (client, token) => GetCampaignPerformanceAsync(request, "sessionCampaignName", client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetCampaignPerformance,
            cancellationToken);
    }

    public async Task<Result<GetCampaignPerformanceApiResults>> GetUtmCampaignPerformanceAsync(
        GetCampaignPerformanceApiRequest request,
        CancellationToken cancellationToken)
    {
        if (request.Limit <= 0)
        {
            return Result<GetCampaignPerformanceApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetUtmCampaignPerformance));
        }

        // Same report as GetCampaignPerformanceAsync, but filtered and grouped on
        // sessionManualCampaignName.
        return await ExecuteGoogleAnalyticsReportAsync(
            request,
            (client, token) => GetCampaignPerformanceAsync(request, "sessionManualCampaignName", client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetUtmCampaignPerformance,
            cancellationToken);
    }

    /// <summary>
    /// Runs a report with metrics only, no dimensions, filtered by stream, country and the
    /// sessionCampaignName dimension, and returns one KPI item per row. CurrencyCode is empty when
    /// the response has no metadata.
    /// </summary>
    private static async Task<GetCampaignKpisApiResults> GetCampaignOverviewAsync(
        GetCampaignKpisApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        var campaignMetrics = CreateTrafficPerformanceMetrics();

        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            DimensionFilter = CreateCampaignDimensionFilter(
                request.DataStreamId,
                request.CountryId,
                "sessionCampaignName"),
            DateRanges = { request.DateRanges },
            Metrics = { campaignMetrics }
        };

        var report = await RunReportAsync(client, reportRequest, cancellationToken);

        return new GetCampaignKpisApiResults
        {
            PropertyQuota = ToPropertyQuota(report.PropertyQuota),
            CurrencyCode = report.Metadata?.CurrencyCode ?? string.Empty,
            Items = report.Rows
                .Where(row => row.MetricValues.Count >= campaignMetrics.Length)
                .Select(row =>
                {
                    // With several date ranges the first dimension value holds the range name.
                    // When a row has no dimension values the name is empty.
                    var item = new CampaignKpisApiItem
                    {
                        DateRangeName = row.DimensionValues.ElementAtOrDefault(0)?.Value ?? string.Empty
                    };

                    PopulateTrafficOverviewMetrics(item, row);

                    return item;
                })
                .ToList()
        };
    }
}
