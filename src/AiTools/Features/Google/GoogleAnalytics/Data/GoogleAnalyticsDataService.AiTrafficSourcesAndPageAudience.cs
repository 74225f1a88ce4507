/*
 * Builds and runs Google Analytics Data API reports for traffic that comes from AI assistant
 * domains, and for a single page's audience. Every AI-traffic report shares one source filter: the
 * caller's data-stream and country filter, combined with an OR group that matches each AI domain
 * exactly or as a subdomain. Performance rows are decoded by fixed metric position, while
 * top-metric rows are decoded by metric name, so the two paths depend on different ordering rules.
 * The page-audience entry points validate the request, build a cache key, and then hand a
 * report-running delegate to the shared cached executor. The overview sends its total and
 * returning-user reports together in one batch and joins them by date-range name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Analytics.Data.V1Beta;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using static Dorvatix.CMS.AiAssistant.Infrastructure.Localization.LocalizationResources.SeoManager.GoogleAnalytics;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Metrics listed in the session-weighted set are averaged, weighted by sessions, and all other
    /// metrics are summed. For example, rows with Value 0.5 over 100 sessions and Value 0.2 over
    /// 300 sessions give (50 + 60) / 400 = 0.275, not 0.7. The input is copied to a list first so
    /// the sequence is enumerated only once, even though it is summed up to three times.
    /// </summary>
    private static decimal AggregateAiTrafficSourceMetric(IEnumerable<AiTrafficSourceMetricItem> items, string metric)
    {
        List<AiTrafficSourceMetricItem> rows = items.ToList();

        if (!GoogleAnalyticsConstants.Metrics.AiTrafficSourceSessionWeightedFields.Contains(metric))
            return rows.Sum(item => item.Value);

        int totalSessions = rows.Sum(item => item.Sessions);
        // With no sessions the weighted average has no denominator, so the method returns 0
        // instead of letting decimal division throw DivideByZeroException.
        if (totalSessions == 0)
            return 0;

        return rows.Sum(item => item.Value * item.Sessions) / totalSessions;
    }

    private static Metric CreateAiTrafficSourceMetric(string metric)
    {
        // Maps an API metric name to its Metric definition, and an unknown name throws
        // ArgumentOutOfRangeException. averageEngagementTimePerSession is not requested directly
        // but is computed by the API from the expression userEngagementDuration/sessions.
        return metric switch
        {
            "sessions" => new Metric { Name = "sessions" },
            "engagedSessions" => new Metric { Name = "engagedSessions" },
            "sessionKeyEventRate" => new Metric { Name = "sessionKeyEventRate" },
            "averageSessionDuration" => new Metric { Name = "averageSessionDuration" },
            "averageEngagementTimePerSession" => new Metric
            {
                Name = "averageEngagementTimePerSession",
                Expression = "userEngagementDuration/sessions"
            },
            "bounceRate" => new Metric { Name = "bounceRate" },
            "keyEvents" => new Metric { Name = "keyEvents" },
            "purchaseRevenue" => new Metric { Name = "purchaseRevenue" },
            "totalRevenue" => new Metric { Name = "totalRevenue" },
            "engagementRate" => new Metric { Name = "engagementRate" },
            "eventCount" => new Metric { Name = "eventCount" },
            "eventValue" => new Metric { Name = "eventValue" },
            _ => throw new ArgumentOutOfRangeException(nameof(metric), metric, null)
        };
    }

    private static async Task<GetAiTrafficSourcePerformanceApiResults> GetAiTrafficSourcePerformanceAsync(
        GetAiTrafficSourcePerformanceApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The same array is used for the request and for the row-length check below, so both
        // always agree on how many metrics each row should carry.
        Metric[] performanceMetrics = CreateAiTrafficSourcePerformanceMetrics();
        RunReportRequest createRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "sessionSource" } },
            Metrics = { performanceMetrics },
            DimensionFilter = CreateAiTrafficDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows
        };
        createRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource"));

        RunReportResponse response = await RunReportAsync(client, createRequest, cancellationToken);

        GetAiTrafficSourcePerformanceApiResults results = new()
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(response.PropertyQuota)),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= performanceMetrics.Length)
                .Select(row =>
                {
                    AiTrafficSourcePerformanceApiItem item = new()
                    {
                        Source = row.DimensionValues[0].Value
                    };
                    PopulateAiTrafficSourcePerformanceMetrics(item, row);

                    return item;
                })
                .ToList()
        };

        return results;
    }

    /// <summary>
    /// The order of this array is a contract: PopulateAiTrafficSourcePerformanceMetrics reads each
    /// value by position. Inserting, removing or reordering an entry here shifts every field that
    /// comes after it.
    /// </summary>
    private static Metric[] CreateAiTrafficSourcePerformanceMetrics()
    {
        return new Metric[]
        {
            new Metric { Name = "sessions" },
            new Metric { Name = "engagedSessions" },
            new Metric { Name = "sessionKeyEventRate" },
            new Metric { Name = "averageSessionDuration" },
            new Metric { Name = "averageEngagementTimePerSession", Expression = "userEngagementDuration/sessions" },
            new Metric { Name = "bounceRate" },
            new Metric { Name = "keyEvents" },
            new Metric { Name = "purchaseRevenue" },
            new Metric { Name = "totalRevenue" },
            new Metric { Name = "engagementRate" },
            new Metric { Name = "eventCount" },
            new Metric { Name = "eventValue" }
        };
    }

    /// <summary>
    /// The index of each value matches its position in CreateAiTrafficSourcePerformanceMetrics, for
    /// example index 4 is the expression-based averageEngagementTimePerSession. Integer and decimal
    /// metrics go through different parsers, so a metric that moves between those types has to
    /// change parser too.
    /// </summary>
    private static void PopulateAiTrafficSourcePerformanceMetrics(
        AiTrafficSourcePerformanceApiItem item,
        Row row)
    {
        item.Sessions = ParseIntMetric(row.MetricValues[0].Value);
        item.EngagedSessions = ParseIntMetric(row.MetricValues[1].Value);
        item.SessionKeyEventRate = ParseDecimalMetric(row.MetricValues[2].Value);
        item.AverageSessionDuration = ParseDecimalMetric(row.MetricValues[3].Value);
        item.AverageEngagementTimePerSession = ParseDecimalMetric(row.MetricValues[4].Value);
        item.BounceRate = ParseDecimalMetric(row.MetricValues[5].Value);
        item.KeyEvents = ParseIntMetric(row.MetricValues[6].Value);
        item.PurchaseRevenue = ParseDecimalMetric(row.MetricValues[7].Value);
        item.TotalRevenue = ParseDecimalMetric(row.MetricValues[8].Value);
        item.EngagementRate = ParseDecimalMetric(row.MetricValues[9].Value);
        item.EventCount = ParseIntMetric(row.MetricValues[10].Value);
        item.EventValue = ParseDecimalMetric(row.MetricValues[11].Value);
    }

    /// <summary>
    /// Unlike the positional performance decoder, this one looks up each value by metric name. The
    /// report may therefore request any subset of metrics in any order, and any metric it did not
    /// request comes out as zero.
    /// </summary>
    private static void PopulateAiTrafficTopMetrics(
        AiTrafficTopMetricsApiModel item,
        Row row,
        IReadOnlyList<Metric> reportMetrics)
    {
        List<string> metricNames = reportMetrics.Select(metric => metric.Name).ToList();

        item.Sessions = ParseIntMetric(GetAiTrafficTopMetricValue(row, metricNames, "sessions"));
        item.EngagedSessions = ParseIntMetric(GetAiTrafficTopMetricValue(row, metricNames, "engagedSessions"));
        item.SessionKeyEventRate = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "sessionKeyEventRate"));
        item.AverageSessionDuration = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "averageSessionDuration"));
        item.AverageEngagementTimePerSession = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "averageEngagementTimePerSession"));
        item.BounceRate = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "bounceRate"));
        item.KeyEvents = ParseIntMetric(GetAiTrafficTopMetricValue(row, metricNames, "keyEvents"));
        item.PurchaseRevenue = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "purchaseRevenue"));
        item.TotalRevenue = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "totalRevenue"));
        item.EngagementRate = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "engagementRate"));
        item.EventCount = ParseIntMetric(GetAiTrafficTopMetricValue(row, metricNames, "eventCount"));
        item.EventValue = ParseDecimalMetric(GetAiTrafficTopMetricValue(row, metricNames, "eventValue"));
    }

    /// <summary>
    /// Returns the text "0" when the metric was not requested or the row is shorter than the
    /// metric's position, so the parsers always receive a numeric string. For example, if the
    /// metric names are sessions and bounceRate, asking for keyEvents yields index -1 and therefore
    /// "0".
    /// </summary>
    private static string GetAiTrafficTopMetricValue(
        Row row,
        IReadOnlyList<string> metricNames,
        string metric)
    {
        int index = metricNames.ToList().IndexOf(metric);
        if (index < 0 || row.MetricValues.Count <= index)
            return "0";

        return row.MetricValues[index].Value;
    }

    /// <summary>
    /// The AI source group is combined with the usual stream and country filter, so a session must
    /// satisfy both to be counted.
    /// </summary>
    private static FilterExpression CreateAiTrafficDimensionFilter(string dataStreamId, string countryId)
    {
        FilterExpression baseFilter = CreateDimensionFilter(dataStreamId, countryId);
        FilterExpression aiSourceFilter = CreateAiTrafficSourceFilter();

        return CombineDimensionFilters(baseFilter, aiSourceFilter);
    }

    /// <summary>
    /// Passing null falls back to the full AI domain list, so callers can narrow the report to
    /// chosen sources without repeating the default set.
    /// </summary>
    internal static FilterExpression CreateAiTrafficSourceFilter(IEnumerable<string> sources = null)
    {
        FilterExpression sourceFilters = new()
        {
            OrGroup = new FilterExpressionList()
        };

        // Each domain adds two case-insensitive alternatives: an exact match, and a suffix match
        // on "." plus the domain. For example, "example.ai" matches "example.ai" and
        // "chat.example.ai", but not "notexample.ai", because the leading dot is required.
        foreach (string source in sources ?? AiTrafficSources.Domains)
        {
            sourceFilters.OrGroup.Expressions.Add(CreateAiTrafficSourceMatchFilter(source, Filter.Types.StringFilter.Types.MatchType.Exact));
            sourceFilters.OrGroup.Expressions.Add(CreateAiTrafficSourceMatchFilter($".{source}", Filter.Types.StringFilter.Types.MatchType.EndsWith));
        }

        return sourceFilters;
    }

    private static FilterExpression CreateAiTrafficSourceMatchFilter(
        string value,
        Filter.Types.StringFilter.Types.MatchType matchType)
    {
        return new FilterExpression
        {
            Filter = new Filter
            {
                FieldName = "sessionSource",
                StringFilter = new Filter.Types.StringFilter
                {
                    Value = value,
                    MatchType = matchType,
                    CaseSensitive = false
                }
            }
        };
    }

    public Task<Result<GetPageAudienceOverviewApiResults>> GetPageAudienceOverviewAsync(
        GetPageAudienceOverviewApiRequest request,
        CancellationToken cancellationToken = default)
    {
        // The date ranges are materialized once, so the emptiness check, the cache key and the
        // report all enumerate the same items.
        request.DateRanges = request.DateRanges.ToList();
        // An invalid request returns a failure result straight away, without building a cache key
        // or calling the API.
        if (string.IsNullOrWhiteSpace(request.PagePath) || !request.DateRanges.Any())
            return Task.FromResult(Result<GetPageAudienceOverviewApiResults>.Failure(_localizationService.Translate(() => FailToGetPageInsights)));

        string cacheKey = _cacheKeyHelper.CreatePageAudienceOverviewCacheKey(request);

        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunPageAudienceOverviewAsync(request, client, token),
            () => FailToGetPageInsights,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.PageInsightsCacheDurationSeconds);
    }

    public Task<Result<GetPageAudienceBreakdownApiResults>> GetPageAudienceBreakdownAsync(
        GetPageAudienceBreakdownApiRequest request,
        CancellationToken cancellationToken = default)
    {
        // The request is rejected unless it has a page path, at least one date range, a limit from
        // 1 to 100, a dimension that TryGetAudienceBreakdownDimensions resolves, and a sort key of
        // "activeUsers" or "value" in any letter case.
        request.DateRanges = request.DateRanges.ToList();
        if (string.IsNullOrWhiteSpace(request.PagePath) ||
            !request.DateRanges.Any() ||
            request.Limit <= 0 ||
            request.Limit > GoogleAnalyticsConstants.PageInsights.MaxAudienceBreakdownLimit ||
            !TryGetAudienceBreakdownDimensions(request.Dimension, out var dimensionNames) ||
            (!string.Equals(request.SortBy, "activeUsers", StringComparison.OrdinalIgnoreCase) &&
             !string.Equals(request.SortBy, "value", StringComparison.OrdinalIgnoreCase)))
        {
            return Task.FromResult(Result<GetPageAudienceBreakdownApiResults>.Failure(_localizationService.Translate(() => FailToGetPageInsights)));
        }

        string cacheKey = _cacheKeyHelper.CreatePageAudienceBreakdownCacheKey(request);

        return ExecuteCachedReportAsync(
            request,
            cacheKey,
            (client, token) => RunPageAudienceBreakdownAsync(request, client, token),
            () => FailToGetPageInsights,
            cancellationToken,
            GoogleAnalyticsConstants.DataApi.PageInsightsCacheDurationSeconds);
    }

    /// <summary>
    /// Makes two reports over the same page filter and date ranges: one for all active and new
    /// users, and one restricted to newVsReturning equal to "returning". The rows of both reports
    /// are keyed by their first dimension value, which is treated as the date-range name and used
    /// to join the two reports.
    /// </summary>
    private static async Task<GetPageAudienceOverviewApiResults> RunPageAudienceOverviewAsync(
        GetPageAudienceOverviewApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        RunReportRequest totalRequest = CreateReportRequest(
            request.PropertyId,
            [],
            [
                new Metric { Name = "activeUsers" },
                new Metric { Name = "newUsers" }
            ],
            CreatePageAudienceDimensionFilter(request),
            request.DateRanges);

        FilterExpression returningFilter = CombineDimensionFilters(
            CreatePageAudienceDimensionFilter(request),
            CreateStringDimensionFilter("newVsReturning", "returning"));

        RunReportRequest returningRequest = CreateReportRequest(
            request.PropertyId,
            [],
            [new Metric { Name = "activeUsers" }],
            returningFilter,
            request.DateRanges);

        // Quota is requested on both reports, because the result merges the quota figures from
        // each response.
        totalRequest.ReturnPropertyQuota = true;
        returningRequest.ReturnPropertyQuota = true;

        BatchRunReportsRequest batchRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Requests =
            {
                totalRequest,
                returningRequest
            }
        };

        // The batch call goes through the throttle, keyed by the property resource name, so it
        // shares limits with the other reports for that property.
        BatchRunReportsResponse batchResponse = await GoogleAnalyticsPropertyThrottle.RunAsync(
            batchRequest.Property,
            token => client.BatchRunReportsAsync(batchRequest, token),
            cancellationToken);

        // The responses come back in the same order as the requests, so index 0 holds the totals
        // and index 1 holds the returning users.
        RunReportResponse audienceResponse = batchResponse.Reports[0];
        RunReportResponse returningResponse = batchResponse.Reports[1];

        // ToDictionary throws if the same date-range name appears on two rows, so each range name
        // must be unique within the returning report.
        Dictionary<string, long> returningUsersByDateRange = returningResponse.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
            .ToDictionary(
                row => row.DimensionValues[0].Value,
                row => ParseLongMetric(row.MetricValues[0].Value));

        // Metric positions are looked up by header name, ignoring case, rather than assumed from
        // the request order.
        Dictionary<string, int> metricIndexes = audienceResponse.MetricHeaders
            .Select((header, index) => new { header.Name, Index = index })
            .ToDictionary(item => item.Name, item => item.Index, StringComparer.OrdinalIgnoreCase);

        return new GetPageAudienceOverviewApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(
                ToPropertyQuota(audienceResponse.PropertyQuota),
                ToPropertyQuota(returningResponse.PropertyQuota)),
            Items = audienceResponse.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row =>
                {
                    string dateRangeName = row.DimensionValues[0].Value;
                    return new PageAudienceMetricsApiItem
                    {
                        DateRangeName = dateRangeName,
                        ActiveUsers = ParseLongMetric(row.MetricValues[metricIndexes["activeUsers"]].Value),
                        NewUsers = ParseLongMetric(row.MetricValues[metricIndexes["newUsers"]].Value),
                        ReturningActiveUsers = returningUsersByDateRange.GetValueOrDefault(dateRangeName)
                    };
                })
                .ToList()
        };
    }
}
