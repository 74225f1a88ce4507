/*
 * Builds Google Analytics Data API report requests for page content and realtime activity, runs
 * them and turns the responses into result objects. Each public method validates or keys its
 * request, then hands ExecuteCachedReportAsync a delegate that builds a RunRealtimeReportRequest,
 * sends it through GoogleAnalyticsPropertyThrottle keyed by property, and parses the rows. Filters
 * are assembled from small pieces with CombineDimensionFilters, so stream and country scoping is
 * shared by every report. The pivot and page-content filter helpers build request shapes for
 * date-range reports, where each listed item carries a prior and a current value.
 */
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Analytics.Data.V1Beta;
using System.Linq.Expressions;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>Builds a pivot report that gives each breakdown row one value per date range.</summary>
    private static RunPivotReportRequest CreatePageContentEventPivotRequest(
        string propertyId,
        IReadOnlyCollection<string> breakdownDimensions,
        IEnumerable<string> filterDimensions,
        IEnumerable<string> metricNames,
        FilterExpression dimensionFilter,
        IReadOnlyCollection<DateRange> dateRanges,
        string currentDateRangeName,
        int limit,
        string sortMetric)
    {
        // Ordering the dateRange pivot inside the breakdown pivot gives each listing both the prior and current window.
        var breakdownPivot = new Pivot
        {
            Limit = limit
        };
        // The breakdown dimensions become this pivot's columns, and Limit caps how many breakdown
        // combinations come back.
        breakdownPivot.FieldNames.AddRange(breakdownDimensions);
        // Ranks breakdown rows by sortMetric in the current date range only, descending, so prior
        // activity does not affect position: page A with 50 prior and 10 current views ranks below
        // page B with 0 prior and 20 current.
        breakdownPivot.OrderBys.Add(new OrderBy
        {
            Pivot = new OrderBy.Types.PivotOrderBy
            {
                MetricName = sortMetric,
                PivotSelections =
                {
                    new OrderBy.Types.PivotOrderBy.Types.PivotSelection
                    {
                        DimensionName = DateRangeDimensionName,
                        DimensionValue = currentDateRangeName
                    }
                }
            },
            Desc = true
        });
        // Rows with equal current values then fall back to ascending dimension values, which gives
        // a repeatable order.
        breakdownPivot.OrderBys.AddRange(breakdownDimensions.Select(dimension => CreateDimensionOrderBy(dimension, false)));

        // The limit equals the number of date ranges so no range is cut from a breakdown row: with
        // prior and current windows the limit is 2.
        var dateRangePivot = new Pivot
        {
            Limit = dateRanges.Count
        };

        dateRangePivot.FieldNames.Add(DateRangeDimensionName);

        // Every dimension named by a pivot or by the filter is requested exactly once; the
        // comparison is ordinal, so names differing only in case would both be kept.
        var reportDimensions = new HashSet<string>(breakdownDimensions, StringComparer.Ordinal);
        reportDimensions.UnionWith(filterDimensions);

        var request = new RunPivotReportRequest
        {
            Property = ToProperty(propertyId),
            DimensionFilter = dimensionFilter,
            ReturnPropertyQuota = true
        };

        // currentDateRangeName is expected to name one of these ranges, because the breakdown
        // pivot's order-by selects its column by that name.
        request.DateRanges.AddRange(dateRanges);
        request.Dimensions.AddRange(reportDimensions.Select(name => new Dimension { Name = name }));
        request.Metrics.AddRange(metricNames.Select(name => new Metric { Name = name }));
        request.Pivots.Add(breakdownPivot);
        request.Pivots.Add(dateRangePivot);
        return request;
    }

    /// <summary>
    /// Yields the dimension names matching the filters built by CreatePageContentFilter; streamId
    /// and pagePath are always yielded, country and host only when non-blank.
    /// </summary>
    private static IEnumerable<string> CreatePageContentFilterDimensions(string countryId, string hostName)
    {
        // The stream and page path define the listing; the other dimensions scope the report when supplied.
        yield return "streamId";
        yield return "pagePath";

        // Whitespace-only values count as absent, the same test the host filter uses.
        if (!string.IsNullOrWhiteSpace(countryId))
        {
            yield return "countryId";
        }

        if (!string.IsNullOrWhiteSpace(hostName))
        {
            yield return "hostName";
        }
    }

    private static FilterExpression CreatePageContentEventBreakdownFilter(GetPageContentEventBreakdownApiRequest request)
    {
        // The event name must match exactly, on top of the shared stream, country, path and host
        // scope.
        var filter = CombineDimensionFilters(
            CreatePageContentFilter(request),
            CreateStringDimensionFilter("eventName", request.EventName, caseSensitive: true));

        if (!request.OutboundOnly)
        {
            // Without the outbound flag every event with this name counts.
            return filter;
        }

        // Google Analytics reports outbound link activity as a click event with an outbound value.
        return CombineDimensionFilters(
            filter,
            CreateStringDimensionFilter("outbound", "true", caseSensitive: false));
    }

    /// <summary>
    /// Both request overloads unpack the same four fields so every page-content report shares one
    /// filter definition.
    /// </summary>
    private static FilterExpression CreatePageContentFilter(GetPageContentOverviewApiRequest request)
    {
        return CreatePageContentFilter(request.DataStreamId, request.CountryId, request.PagePath, request.HostName);
    }

    private static FilterExpression CreatePageContentFilter(GetPageContentEventBreakdownApiRequest request)
    {
        return CreatePageContentFilter(request.DataStreamId, request.CountryId, request.PagePath, request.HostName);
    }

    /// <summary>
    /// CombineDimensionFilters takes two expressions, so the three parts are nested; when the host
    /// is blank, null is passed in place of a host filter.
    /// </summary>
    private static FilterExpression CreatePageContentFilter(
        string dataStreamId,
        string countryId,
        string pagePath,
        string hostName)
    {
        // The stream and page path define the content listing; the other dimensions are optional narrowing filters.
        return CombineDimensionFilters(
            CombineDimensionFilters(
                CreateDimensionFilter(dataStreamId, countryId),
                CreatePagePathFilter(pagePath)),
            string.IsNullOrWhiteSpace(hostName) ? null : CreateStringDimensionFilter("hostName", hostName, caseSensitive: false));
    }

    /// <summary>
    /// Maps each metric header name to its column position, ignoring case, so values can be read by
    /// name in any order: headers activeUsers and eventCount give activeUsers 0 and eventCount 1.
    /// </summary>
    private static Dictionary<string, int> CreateMetricIndexes(RunReportResponse report)
    {
        return report.MetricHeaders
            .Select((header, index) => new { header.Name, Index = index })
            .ToDictionary(pair => pair.Name, pair => pair.Index, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>Returns the latest activity in Google Analytics' last 30-minute period and the minute before it.</summary>
    public Task<Result<GetPageRealtimeOverviewApiResults>> GetPageRealtimeOverviewAsync(
        GetPageRealtimeOverviewApiRequest request,
        CancellationToken cancellationToken = default)
    {
        // The report kind "overview" and an empty extra segment keep this key apart from the trend
        // and breakdown keys built from the same request.
        return ExecutePageRealtimeReportAsync<GetPageRealtimeOverviewApiRequest, GetPageRealtimeOverviewApiResults>(
            request,
            _cacheKeyHelper.CreatePageRealtimeCacheKey(request, "overview", string.Empty),
            (client, token) => RunPageRealtimeOverviewAsync(request, client, token),
            cancellationToken);
    }

    /// <summary>Returns Google Analytics' last 30-minute activity in minute order for the selected page title.</summary>
    public Task<Result<GetPageRealtimeTrendApiResults>> GetPageRealtimeTrendAsync(
        GetPageRealtimeTrendApiRequest request,
        CancellationToken cancellationToken = default)
    {
        return ExecutePageRealtimeReportAsync<GetPageRealtimeTrendApiRequest, GetPageRealtimeTrendApiResults>(
            request,
            _cacheKeyHelper.CreatePageRealtimeCacheKey(request, "trend", string.Empty),
            (client, token) => RunPageRealtimeTrendAsync(request, client, token),
            cancellationToken);
    }

    /// <summary>Returns a few recent-context values for the selected page title.</summary>
    public Task<Result<GetPageRealtimeBreakdownApiResults>> GetPageRealtimeBreakdownAsync(
        GetPageRealtimeBreakdownApiRequest request,
        CancellationToken cancellationToken = default)
    {
        // Dimension and limit change the result, so they join the key, for example "country:5".
        return ExecutePageRealtimeReportAsync<GetPageRealtimeBreakdownApiRequest, GetPageRealtimeBreakdownApiResults>(
            request,
            _cacheKeyHelper.CreatePageRealtimeCacheKey(request, "breakdown", $"{request.Dimension}:{request.Limit}"),
            (client, token) => GetPageRealtimeBreakdownAsync(request, client, token),
            cancellationToken);
    }

    /// <summary>
    /// All three page realtime requests are passed here as TRequest, so each derives from the
    /// overview request; the failure message is produced lazily through the lambda.
    /// </summary>
    private Task<Result<TResult>> ExecutePageRealtimeReportAsync<TRequest, TResult>(
        TRequest request,
        string cacheKey,
        Func<BetaAnalyticsDataClient, CancellationToken, Task<TResult>> runReport,
        CancellationToken cancellationToken)
        where TRequest : GetPageRealtimeOverviewApiRequest
        where TResult : GoogleAnalyticsDataApiResults
    {
        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            runReport,
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRealtimeStatistics,
            cancellationToken,
            GoogleAnalyticsConstants.Realtime.CacheDurationSeconds);
    }

    private static async Task<GetPageRealtimeOverviewApiResults> RunPageRealtimeOverviewAsync(
        GetPageRealtimeOverviewApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The metric order matters: values are read back by position, 0 to 3, below.
        var reportRequest = new RunRealtimeReportRequest
        {
            Property = ToProperty(request.PropertyId),
            ReturnPropertyQuota = true,
            Metrics =
            {
                new Metric { Name = "activeUsers" },
                new Metric { Name = "screenPageViews" },
                new Metric { Name = "eventCount" },
                new Metric { Name = "keyEvents" }
            },
            DimensionFilter = CreatePageTitleFilter(request.DataStreamId, request.CountryId, request.PageTitle)
        };

        // Two named minute ranges make the response carry a date-range dimension whose value tells
        // which window each row belongs to.
        AddLast30MinutesRange(reportRequest);
        AddPreviousMinuteRange(reportRequest);

        var response = await GoogleAnalyticsPropertyThrottle.RunAsync(
                reportRequest.Property,
                token => client.RunRealtimeReportAsync(reportRequest, token),
                cancellationToken);

        // Finds the column of the date-range dimension, or -1 when the response has no such
        // column.
        var dateRangeDimensionIndex = response.DimensionHeaders
            .Select((header, index) => new { header, index })
            .Where(item => item.header.Name == DateRangeDimensionName)
            .Select(item => item.index)
            .DefaultIfEmpty(-1)
            .First();
        // Without that column the lookup stays empty; otherwise rows are keyed by range name,
        // case-insensitively, and rows too short to hold the column are skipped.
        var rowsByDateRange = dateRangeDimensionIndex < 0
            ? new Dictionary<string, Row>(StringComparer.OrdinalIgnoreCase)
            : response.Rows
                .Where(row => row.DimensionValues.Count > dateRangeDimensionIndex)
                .ToDictionary(
                    row => row.DimensionValues[dateRangeDimensionIndex].Value,
                    StringComparer.OrdinalIgnoreCase);

        // A missing row leaves null, so the metric reads below pass a null value into
        // ParseLongMetric.
        rowsByDateRange.TryGetValue("last_30_minutes", out var currentRow);
        rowsByDateRange.TryGetValue("previousMinute", out var previousMinuteRow);

        var currentMetrics = currentRow?.MetricValues;
        var previousMinuteMetrics = previousMinuteRow?.MetricValues;

        // Only active users is reported for the previous minute; views, events and key events come
        // from the 30-minute window.
        return new GetPageRealtimeOverviewApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            ActiveUsers = ParseLongMetric(currentMetrics?.ElementAtOrDefault(0)?.Value),
            ActiveUsersPreviousMinute = ParseLongMetric(previousMinuteMetrics?.ElementAtOrDefault(0)?.Value),
            Views = ParseLongMetric(currentMetrics?.ElementAtOrDefault(1)?.Value),
            Events = ParseLongMetric(currentMetrics?.ElementAtOrDefault(2)?.Value),
            KeyEvents = ParseLongMetric(currentMetrics?.ElementAtOrDefault(3)?.Value)
        };
    }

    private static async Task<GetPageRealtimeTrendApiResults> RunPageRealtimeTrendAsync(
        GetPageRealtimeTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // Grouping by minutesAgo gives at most one row per minute of activity.
        var reportRequest = new RunRealtimeReportRequest
        {
            Property = ToProperty(request.PropertyId),
            ReturnPropertyQuota = true,
            Dimensions =
            {
                new Dimension { Name = "minutesAgo" }
            },
            Metrics =
            {
                new Metric { Name = "activeUsers" },
                new Metric { Name = "eventCount" },
                new Metric { Name = "screenPageViews" }
            },
            DimensionFilter = CreatePageTitleFilter(request.DataStreamId, request.CountryId, request.PageTitle)
        };

        AddLast30MinutesRange(reportRequest);
        // Thirty rows match the 0 to 29 minute window.
        reportRequest.Limit = 30;

        var response = await GoogleAnalyticsPropertyThrottle.RunAsync(
                reportRequest.Property,
                token => client.RunRealtimeReportAsync(reportRequest, token),
                cancellationToken);

        // Google reports only minutes with activity.
        var reported = response.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 2)
            .Select(row => new PageRealtimeTrendApiItem
            {
                MinutesAgo = int.TryParse(row.DimensionValues[0].Value, out var minutesAgo) ? minutesAgo : -1,
                ActiveUsers = ParseLongMetric(row.MetricValues[0].Value),
                EventCount = ParseLongMetric(row.MetricValues[1].Value),
                PageViews = ParseLongMetric(row.MetricValues[2].Value)
            })
            .Where(item => item.MinutesAgo is >= 0 and <= 29)
            .ToDictionary(item => item.MinutesAgo);

        // Rows whose minutesAgo does not parse become -1 and are dropped by the 0 to 29 check. The
        // gaps are then filled: the range 29 down to 0 lists the oldest minute first, and each
        // missing minute gets an item carrying only its MinutesAgo. With activity at minutes 0 and
        // 5 only, the list still has 30 items, minute 5 at position 24 and minute 0 last.
        return new GetPageRealtimeTrendApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items = Enumerable.Range(0, 30)
                .Reverse()
                .Select(minutesAgo => reported.TryGetValue(minutesAgo, out var item)
                    ? item
                    : new PageRealtimeTrendApiItem { MinutesAgo = minutesAgo })
                .ToList()
        };
    }

    /// <summary>
    /// The title must match unifiedScreenName exactly.
    /// </summary>
    private static FilterExpression CreatePageTitleFilter(
        string dataStreamId,
        string countryId,
        string pageTitle)
    {
        // The Realtime API exposes the selected content's title, but not its final URL. Scope by title and the
        // same stream/country pair.
        return CombineDimensionFilters(
            CreateDimensionFilter(dataStreamId, countryId),
            CreateStringDimensionFilter(
                "unifiedScreenName",
                pageTitle,
                caseSensitive: true));
    }

    /// <summary>
    /// Covers only the single minute one minute ago; its name is the key the overview looks up.
    /// </summary>
    private static void AddPreviousMinuteRange(RunRealtimeReportRequest request)
    {
        request.MinuteRanges.Add(new MinuteRange
        {
            Name = "previousMinute",
            StartMinutesAgo = 1,
            EndMinutesAgo = 1
        });
    }

    public Task<Result<GetRealtimeBreakdownApiResults>> GetRealtimeBreakdownAsync(
        GetRealtimeBreakdownApiRequest request,
        CancellationToken cancellationToken = default)
    {
        // Null becomes empty and ordinal duplicates are removed; the caller's request is changed,
        // so validation, cache key and report all see the cleaned list.
        request.Metrics = (request.Metrics ?? Array.Empty<string>())
            .Distinct(StringComparer.Ordinal)
            .ToArray();

        // Rejects an unsupported dimension and metric combination, a sort metric that is not
        // requested, a limit outside 1 to 50, and a country given with any dimension but city or
        // as blank text. Since && binds tighter than ||, the country clause is a single test:
        // Dimension "country" with Country "France" fails, and Dimension "city" with Country "  "
        // fails.
        var hasInvalidScope =
            !GoogleAnalyticsConstants.Realtime.IsSupportedBreakdown(request.Dimension, request.Metrics) ||
            !request.Metrics.Contains(request.SortBy, StringComparer.Ordinal) ||
            request.Limit is < 1 or > GoogleAnalyticsConstants.Realtime.MaxBreakdownLimit ||
            request.Country != null && (request.Dimension != "city" || string.IsNullOrWhiteSpace(request.Country));

        if (hasInvalidScope)
        {
            // Invalid requests fail at once, before any cache lookup or API call.
            return Task.FromResult(Result<GetRealtimeBreakdownApiResults>.Failure(
                _localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRealtimeBreakdown)));
        }

        // Trimming happens after validation, so " France " becomes "France" before it reaches the
        // cache key and the filter.
        request.Country = request.Country?.Trim();

        // The key is built from the normalized request, so requests differing only in duplicate
        // metrics or country padding share an entry.
        return ExecuteCachedReportAsync(
            request,
            _cacheKeyHelper.CreateRealtimeBreakdownCacheKey(request),
            (client, token) => RunRealtimeBreakdownAsync(request, client, token),
            () => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetRealtimeBreakdown,
            cancellationToken,
            GoogleAnalyticsConstants.Realtime.CacheDurationSeconds);
    }

    /// <summary>
    /// For city, country is added as a second dimension, so cities with the same name in different
    /// countries come back as separate rows.
    /// </summary>
    internal static RunRealtimeReportRequest CreateRealtimeBreakdownReportRequest(GetRealtimeBreakdownApiRequest request)
    {
        var reportDimensions = request.Dimension == "city"
            ? new[]
            {
                "city",
                "country"
            }
            : new[] { request.Dimension! };

        // The country filter exists only when a country was supplied, which validation limits to
        // the city dimension.
        var countryFilter = request.Country == null
            ? null
            : CreateStringDimensionFilter(
                "country",
                request.Country,
                caseSensitive: false);

        if (countryFilter != null)
        {
            // The country filter ends up with the Exact match type, whatever
            // CreateStringDimensionFilter set.
            countryFilter.Filter.StringFilter.MatchType = Filter.Types.StringFilter.Types.MatchType.Exact;
        }

        var reportRequest = new RunRealtimeReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                reportDimensions.Select(name => new Dimension { Name = name })
            },
            Metrics =
            {
                request.Metrics.Select(name => new Metric { Name = name })
            },
            DimensionFilter = CombineDimensionFilters(
                CreateDimensionFilter(request.DataStreamId, request.CountryId),
                countryFilter),
            Limit = request.Limit,
            ReturnPropertyQuota = true
        };

        AddLast30MinutesRange(reportRequest);
        // The primary sort is SortBy descending; validation has already ensured it is one of the
        // requested metrics.
        reportRequest.OrderBys.Add(CreateMetricOrderBy(request.SortBy, true));

        // For screen names sorted by active users, break ties by views.
        if (request.Dimension == "unifiedScreenName" &&
            request.SortBy == "activeUsers" &&
            request.Metrics.Contains("screenPageViews", StringComparer.Ordinal))
        {
            // Screen names with equal active users are then ordered by views, highest first.
            reportRequest.OrderBys.Add(CreateMetricOrderBy("screenPageViews", true));
        }

        // Remaining ties fall back to ascending dimension values, city before country, giving a
        // stable order.
        foreach (var dimension in reportDimensions)
        {
            reportRequest.OrderBys.Add(CreateDimensionOrderBy(dimension, false));
        }

        return reportRequest;
    }

    private static async Task<GetRealtimeBreakdownApiResults> RunRealtimeBreakdownAsync(
        GetRealtimeBreakdownApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // Building the request is kept in the internal static method so it can be produced without
        // a client.
        var reportRequest = CreateRealtimeBreakdownReportRequest(request);

        var response = await GoogleAnalyticsPropertyThrottle.RunAsync(
                reportRequest.Property,
                token => client.RunRealtimeReportAsync(reportRequest, token),
                cancellationToken);

        // The request is passed along so the parser can interpret rows against the requested
        // dimension and metrics.
        return ParseRealtimeBreakdown(response, request);
    }
}
