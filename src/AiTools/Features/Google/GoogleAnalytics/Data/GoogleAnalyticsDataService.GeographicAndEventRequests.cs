/*
 * Builds Google Analytics Data API report requests for geographic and event reports and maps the
 * responses into the tool's result models. The public geographic methods check request values
 * first. When a check fails they return an already completed failure Result with a translated
 * message and never touch the cache or the API. Otherwise they build a cache key with _cacheKeyHelper and pass
 * a report delegate to ExecuteCachedReportAsync. The private event methods each build one
 * RunReportRequest, send it through RunReportAsync and turn rows into items, skipping rows with
 * fewer dimension or metric values than the request asked for. Small helpers build the filters and
 * sort orders these requests share.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;
using Google.Protobuf.WellKnownTypes;
using GoogleAnalyticsData = global::Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService {

    /// <summary>
    /// Unlike its siblings, this method does no input checks before caching. 86400 seconds is 24 ×
    /// 60 × 60, one day.
    /// </summary>
    public async Task<Result<GetGeographicCoverageApiResults>> GetGeographicCoverageAsync(GetGeographicCoverageApiRequest request, CancellationToken cancellationToken) {
        string cacheKey = _cacheKeyHelper.CreateGeographicCoverageCacheKey(request);

        return await ExecuteCachedReportAsync<GetGeographicCoverageApiResults>(request, cacheKey, (client, token) => GetGeographicCoverageAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// Level and Metric must both belong to their allowed sets. ParentScopeLevel may be blank, but
    /// if it is given it must also be a location dimension. Any mismatch returns a completed failed
    /// task before a cache key is built.
    /// </summary>
    public Task<Result<GetGeographicDistributionApiResults>> GetGeographicDistributionAsync(GetGeographicDistributionApiRequest request, CancellationToken cancellationToken) {
        if (!GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Contains(request.Level)
            || !GoogleAnalyticsConstants.Metrics.GeographicDistributionMetricFields.Contains(request.Metric)
            || (!string.IsNullOrWhiteSpace(request.ParentScopeLevel)
                && !GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Contains(request.ParentScopeLevel))) {
            return Task.FromResult(Result<GetGeographicDistributionApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview)));
        }

        string cacheKey = _cacheKeyHelper.CreateGeographicDistributionCacheKey(request);

        return ExecuteCachedReportAsync<GetGeographicDistributionApiResults>(request, cacheKey, (client, token) => GetGeographicDistributionAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetGeographicLocationPerformanceApiResults>> GetGeographicLocationPerformanceAsync(GetGeographicLocationPerformanceApiRequest request, CancellationToken cancellationToken) {
        // Limit must be at least 1 and Offset at least 0, so a page request such as Limit 0 or
        // Offset -5 fails here instead of reaching the API. The level checks match those of the
        // distribution report.
        if (request.Limit <= 0 || request.Offset < 0 || !GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Contains(request.Level)
            || (!string.IsNullOrWhiteSpace(request.ParentScopeLevel) && !GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Contains(request.ParentScopeLevel))) {
            return Task.FromResult(Result<GetGeographicLocationPerformanceApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance)));
        }

        string cacheKey = _cacheKeyHelper.CreateGeographicLocationPerformanceCacheKey(request);

        return ExecuteCachedReportAsync<GetGeographicLocationPerformanceApiResults>(request, cacheKey, (client, token) => GetGeographicLocationPerformanceAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetGeographicLocationDetailOverviewApiResults>> GetGeographicLocationDetailOverviewAsync(GetGeographicLocationDetailOverviewApiRequest request, CancellationToken cancellationToken) {
        // Materialising DateRanges into a list lets the Any() check and the later cache key and
        // report use the same items without enumerating the source again. It replaces the
        // request's own property.
        request.DateRanges = request.DateRanges.ToList();
        // At least one date range, an allowed location scope level and a non-blank scope value are
        // all required. An empty range list fails even when the other fields are valid.
        if (!request.DateRanges.Any()
            || !GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Contains(request.LocationScopeLevel)
            || string.IsNullOrWhiteSpace(request.LocationScopeValue)) {
            return Task.FromResult(Result<GetGeographicLocationDetailOverviewApiResults>.Failure(_localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview)));
        }

        string cacheKey = _cacheKeyHelper.CreateGeographicLocationDetailOverviewCacheKey(request);

        return ExecuteCachedReportAsync<GetGeographicLocationDetailOverviewApiResults>(request, cacheKey, (client, token) => GetGeographicLocationDetailOverviewAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyOverview,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetGeographicLocationAcquisitionMixApiResults>> GetGeographicLocationAcquisitionMixAsync(GetGeographicLocationAcquisitionMixApiRequest request, CancellationToken cancellationToken) {
        // Like the device report below, the acquisition mix goes straight to the cached report
        // without checking its request values.
        string cacheKey = _cacheKeyHelper.CreateGeographicLocationAcquisitionMixCacheKey(request);

        return ExecuteCachedReportAsync<GetGeographicLocationAcquisitionMixApiResults>(request, cacheKey, (client, token) => GetGeographicLocationAcquisitionMixAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    public Task<Result<GetGeographicLocationDevicePerformanceApiResults>> GetGeographicLocationDevicePerformanceAsync(GetGeographicLocationDevicePerformanceApiRequest request, CancellationToken cancellationToken) {
        string cacheKey = _cacheKeyHelper.CreateGeographicLocationDevicePerformanceCacheKey(request);

        return ExecuteCachedReportAsync<GetGeographicLocationDevicePerformanceApiResults>(request, cacheKey, (client, token) => GetGeographicLocationDevicePerformanceAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetTechnologyPerformance,
            cancellationToken,
            cacheDurationSeconds: GoogleAnalyticsConstants.DataApi.CacheDurationSeconds);
    }

    /// <summary>
    /// No dimensions are requested here. The first dimension value of each row is read as the date
    /// range name, so rows without one are dropped by the filter below.
    /// </summary>
    private static async Task<GetEventOverviewApiResults> GetEventOverviewAsync(GetEventOverviewApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken) {
        var eventMetrics = CreateTrafficPerformanceMetrics();
        var reportRequest = new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            DimensionFilter = CreateEventOverviewDimensionFilter(request.DataStreamId, request.CountryId, request.EventName),
            DateRanges = { request.DateRanges },
            Metrics = { eventMetrics }
        };
        // Rows with fewer metric values than eventMetrics are skipped, because
        // PopulateTrafficOverviewMetrics reads metrics by position.
        var result = await RunReportAsync(client, reportRequest, cancellationToken);

        return new GetEventOverviewApiResults {
            PropertyQuota = ToPropertyQuota(result.PropertyQuota),
            CurrencyCode = result.Metadata?.CurrencyCode ?? string.Empty,
            Items = [.. result.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= eventMetrics.Length).Select(row => {
                var item = new EventOverviewApiItem { DateRangeName = row.DimensionValues[0].Value };
                PopulateTrafficOverviewMetrics(item, row);
                return item;
            })]
        };
    }
    private static async Task<GetEventOverviewTrendApiResults> GetEventOverviewTrendAsync(GetEventOverviewTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken) {
        // The period dimension comes from PeriodType and drives three things: grouping, sort order
        // and how each row's value is turned into a date range and start date.
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        var eventMetrics = CreateTrafficPerformanceMetrics();
        var reportRequest = new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new GoogleAnalyticsData.Dimension { Name = periodDimension } },
            DimensionFilter = CreateEventOverviewDimensionFilter(request.DataStreamId, request.CountryId, request.EventName),
            DateRanges = { request.DateRange },
            Metrics = { eventMetrics }
        };
        // The false argument sits where other order helpers take SortDesc, so periods are
        // requested in rising numeric order.
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));

        var result = await RunReportAsync(client, reportRequest, cancellationToken);

        var items = result.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= eventMetrics.Length)
            .Select(row => {
                // Both DateRange and Date are derived from the same raw period value. Date is the
                // key FillMissingPeriods uses to match rows to periods.
                var item = new EventOverviewTrendApiItem { DateRange = GetTrendDateRange(row.DimensionValues[0].Value, request.PeriodType), Date = GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType) };
                PopulateTrafficOverviewMetrics(item, row);
                return item;
            });

        // FillMissingPeriods covers every period between the request's start and end dates.
        // Periods with no row get a placeholder item that carries only DateRange and Date, so its
        // metrics keep their default values.
        return new GetEventOverviewTrendApiResults {
            PropertyQuota = ToPropertyQuota(result.PropertyQuota),
            Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(request.DateRange.StartDate, request.DateRange.EndDate, request.PeriodType, items, item => item.Date, period => new EventOverviewTrendApiItem { DateRange = period, Date = period.FromDate })
        };
    }

    /// <summary>
    /// Results are paged by Limit and Offset. RowCount reports the full number of matching rows, so
    /// callers can page through them.
    /// </summary>
    private static async Task<GetEventPerformanceApiResults> GetEventPerformanceAsync(GetEventPerformanceApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken) {
        var performanceMetrics = CreateTrafficPerformanceMetrics();
        var reportRequest = new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new GoogleAnalyticsData.Dimension { Name = "eventName" } },
            Metrics = { performanceMetrics },
            DimensionFilter = CombineDimensionFilters(CreateDimensionFilter(request.DataStreamId, request.CountryId), CreateEventPerformanceFilter(request)),
            DateRanges = { request.DateRange },
            MetricAggregations = { MetricAggregation.Total },
            Limit = request.Limit,
            Offset = request.Offset
        };


        // With AggregateByEventName, rows are grouped by event name alone. Otherwise isKeyEvent is
        // added as a second dimension, which can give two rows per event.
        if (!request.AggregateByEventName) {
            reportRequest.Dimensions.Add(new GoogleAnalyticsData.Dimension { Name = "isKeyEvent" });
        }

        reportRequest.OrderBys.AddRange(CreateEventPerformanceOrderBys(request));
        var result = await RunReportAsync(client, reportRequest, cancellationToken);
        // The dimension count is read after the optional isKeyEvent dimension is added, so the row
        // filter requires both values when both were requested.
        var dimensionCount = reportRequest.Dimensions.Count;

        return new GetEventPerformanceApiResults {
            PropertyQuota = ToPropertyQuota(result.PropertyQuota),
            RowCount = result.RowCount,
            CurrencyCode = result.Metadata?.CurrencyCode ?? string.Empty,
            Items = [.. result.Rows.Where(row => row.DimensionValues.Count >= dimensionCount && row.MetricValues.Count >= performanceMetrics.Length).Select(row => {
                var item = new EventPerformanceApiItem {
                    EventName = row.DimensionValues[0].Value
                };
                // The short-circuit reads DimensionValues[1] only when isKeyEvent was requested,
                // and the dimensionCount filter guarantees that value exists. Any value that does
                // not parse as a bool counts as false.
                item.IsKeyEvent = !request.AggregateByEventName && bool.TryParse(row.DimensionValues[1].Value, out var isKeyEvent) && isKeyEvent;
                PopulateTrafficPerformanceMetrics(item, row);
                return item;
            })]
        };
    }

    /// <summary>
    /// The four metrics are listed in a fixed order. Rows, totals and CreateEventBreakdownMetrics
    /// all read them by position: 0 is eventCount, 1 is activeUsers, 2 is keyEvents and 3 is
    /// eventValue.
    /// </summary>
    private static async Task<GetEventBreakdownApiResults> GetEventBreakdownAsync(GetEventBreakdownApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken) {
        var reportRequest = new RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new GoogleAnalyticsData.Dimension { Name = request.Dimension } },
            Metrics = {
                new GoogleAnalyticsData.Metric { Name = "eventCount" },
                new GoogleAnalyticsData.Metric { Name = "activeUsers" },
                new GoogleAnalyticsData.Metric { Name = "keyEvents" },
                new GoogleAnalyticsData.Metric { Name = "eventValue" }
            },
            DimensionFilter = CombineDimensionFilters(CreateDimensionFilter(request.DataStreamId, request.CountryId), CreateEventBreakdownFilter(request)),
            DateRanges = { request.DateRange },
            MetricAggregations = { MetricAggregation.Total },
            Limit = request.Limit,
            Offset = request.Offset
        };
        // The metric sort chosen by SortBy comes first. The breakdown dimension follows in the
        // same direction as a tie-breaker, so rows with equal metric values keep a stable order
        // across pages.
        reportRequest.OrderBys.Add(CreateEventBreakdownOrderBy(request));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy(request.Dimension, request.SortDesc));
        var result = await RunReportAsync(client, reportRequest, cancellationToken);

        // Totals come from the first totals row. If there is none, null reaches
        // CreateEventBreakdownMetrics and every total is parsed from a null value.
        return new GetEventBreakdownApiResults {
            PropertyQuota = ToPropertyQuota(result.PropertyQuota),
            RowCount = result.RowCount,
            CurrencyCode = result.Metadata?.CurrencyCode ?? string.Empty,
            Total = CreateEventBreakdownMetrics(result.Totals.FirstOrDefault()?.MetricValues),
            Items = [.. result.Rows.Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= 4).Select(row => new EventBreakdownApiItem {
                DimensionValue = CreateEventBreakdownDimensionValue(row),
                EventCount = ParseIntMetric(row.MetricValues[0].Value),
                ActiveUsers = ParseIntMetric(row.MetricValues[1].Value),
                KeyEvents = ParseIntMetric(row.MetricValues[2].Value),
                EventValue = ParseDecimalMetric(row.MetricValues[3].Value)
            })]
        };
    }

    /// <summary>
    /// Returns null when neither condition applies. One condition is returned unwrapped, and two
    /// conditions are joined in an AND group, so both the key-event test and the name search must
    /// match.
    /// </summary>
    private static GoogleAnalyticsData.FilterExpression? CreateEventPerformanceFilter(GetEventPerformanceApiRequest request) {
        var expressions = new List<GoogleAnalyticsData.FilterExpression>();

        if (request.IsKeyEvent) {
            expressions.Add(CreateStringDimensionFilter("isKeyEvent", "true", caseSensitive: false));
        }

        if (!string.IsNullOrWhiteSpace(request.SearchText)) {
            expressions.Add(CreateContainsDimensionFilter("eventName", request.SearchText));
        }

        return expressions.Count switch {
            0 => null,
            1 => expressions[0],
            _ => new GoogleAnalyticsData.FilterExpression { AndGroup = new GoogleAnalyticsData.FilterExpressionList { Expressions = { expressions } } }
        };
    }

    /// <summary>
    /// The event name filter is exact and is added only when a name is given. A blank name passes
    /// null to CombineDimensionFilters, leaving just the stream and country filter.
    /// </summary>
    private static GoogleAnalyticsData.FilterExpression? CreateEventOverviewDimensionFilter(string dataStreamId, string countryId, string eventName) {
        return CombineDimensionFilters(
            CreateDimensionFilter(dataStreamId, countryId),
            string.IsNullOrWhiteSpace(eventName) ? null : CreateStringDimensionFilter("eventName", eventName, caseSensitive: true));
    }

    /// <summary>
    /// The exact event name filter is always present, so this always returns an AND group, even
    /// when it holds only one expression. The search text adds an OR group holding a single
    /// contains-filter on the breakdown dimension.
    /// </summary>
    private static GoogleAnalyticsData.FilterExpression? CreateEventBreakdownFilter(GetEventBreakdownApiRequest request) {
        var expressions = new List<GoogleAnalyticsData.FilterExpression> { CreateStringDimensionFilter("eventName", request.EventName, caseSensitive: true) };

        if (!string.IsNullOrWhiteSpace(request.SearchText)) {
            var orGroup = new GoogleAnalyticsData.FilterExpression { OrGroup = new GoogleAnalyticsData.FilterExpressionList() };
            orGroup.OrGroup.Expressions.Add(CreateContainsDimensionFilter(request.Dimension, request.SearchText));
            expressions.Add(orGroup);
        }

        return new GoogleAnalyticsData.FilterExpression { AndGroup = new GoogleAnalyticsData.FilterExpressionList { Expressions = { expressions } } };
    }

    private static GoogleAnalyticsData.OrderBy CreateEventBreakdownOrderBy(GetEventBreakdownApiRequest request) {
        return CreateMetricOrderBy(request.SortBy, request.SortDesc);
    }

    private static string CreateEventBreakdownDimensionValue(Row row) {
        return row.DimensionValues[0].Value;
    }

    /// <summary>
    /// ElementAtOrDefault makes a short or null value list yield null for each missing position
    /// instead of throwing. For example, with two values, keyEvents and eventValue are parsed from
    /// null.
    /// </summary>
    private static EventBreakdownMetricsApiModel CreateEventBreakdownMetrics(IEnumerable<global::Google.Analytics.Data.V1Beta.MetricValue>? metricValues) {
        return new EventBreakdownMetricsApiModel {
            EventCount = ParseIntMetric(metricValues?.ElementAtOrDefault(0)?.Value),
            ActiveUsers = ParseIntMetric(metricValues?.ElementAtOrDefault(1)?.Value),
            KeyEvents = ParseIntMetric(metricValues?.ElementAtOrDefault(2)?.Value),
            EventValue = ParseDecimalMetric(metricValues?.ElementAtOrDefault(3)?.Value)
        };
    }

    /// <summary>
    /// Unknown SortBy values fall back to eventCount. "isKeyEvent" also falls back to eventCount
    /// when rows are aggregated, because that dimension is then absent from the report.
    /// </summary>
    private static IEnumerable<GoogleAnalyticsData.OrderBy> CreateEventPerformanceOrderBys(GetEventPerformanceApiRequest request) {
        var orderBys = new List<GoogleAnalyticsData.OrderBy> {
            request.SortBy switch {
                "eventName" => CreateDimensionOrderBy("eventName", request.SortDesc),
                "isKeyEvent" when !request.AggregateByEventName => CreateDimensionOrderBy("isKeyEvent", request.SortDesc),
                "eventCount" => CreateMetricOrderBy("eventCount", request.SortDesc),
                "activeUsers" => CreateMetricOrderBy("activeUsers", request.SortDesc),
                "eventCountPerUser" => CreateMetricOrderBy("eventCountPerUser", request.SortDesc),
                "keyEvents" => CreateMetricOrderBy("keyEvents", request.SortDesc),
                "eventValue" => CreateMetricOrderBy("eventValue", request.SortDesc),
                _ => CreateMetricOrderBy("eventCount", request.SortDesc)
            }
        };

        // Tie-breakers follow the primary order in the same direction. For SortBy "keyEvents"
        // without aggregation the order is keyEvents, then eventName, then isKeyEvent. A key
        // already used as the primary sort is not repeated.
        if (request.SortBy != "eventName") {
            orderBys.Add(CreateDimensionOrderBy("eventName", request.SortDesc));
        }

        // isKeyEvent is only a tie-breaker when it is one of the requested dimensions, which
        // happens only when rows are not aggregated by event name.
        if (!request.AggregateByEventName && request.SortBy != "isKeyEvent") {
            orderBys.Add(CreateDimensionOrderBy("isKeyEvent", request.SortDesc));
        }

        return orderBys;
    }

    /// <summary>
    /// Limit 1 keeps at most one row in the response, while MetricAggregation.Total still asks for
    /// session totals across all rows. The property quota is requested along with the report.
    /// </summary>
    private static GoogleAnalyticsData.RunReportRequest CreateGeographicCoverageReportRequest(GetGeographicCoverageApiRequest request, IReadOnlyList<string> dimensions) {
        return new GoogleAnalyticsData.RunReportRequest {
            Property = ToProperty(request.PropertyId),
            Dimensions = { dimensions.Select(dimension => new GoogleAnalyticsData.Dimension { Name = dimension }) },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Metrics = { new GoogleAnalyticsData.Metric { Name = "sessions" } },
            MetricAggregations = { MetricAggregation.Total },
            ReturnPropertyQuota = true,
            Limit = 1
        };
    }
}
