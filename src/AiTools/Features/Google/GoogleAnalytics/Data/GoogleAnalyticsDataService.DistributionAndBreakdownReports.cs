/*
 * Builds Google Analytics Data API reports for one property, runs them through the supplied client
 * and turns the response rows into result items with totals and quota. The three standard reports
 * share one shape: one dimension, a filter on data stream and country from CreateDimensionFilter,
 * the request's date range, a Total aggregation, and ordering by a metric descending with the
 * dimension as a tie-break. They run through RunReportAsync. The realtime breakdown builds a
 * realtime request over the last 30 minutes instead and runs it through
 * GoogleAnalyticsPropertyThrottle, keyed by the property name. Every method skips rows that lack
 * the dimension or metric values it reads, so indexing into a row cannot throw.
 */
using Dorvatix.CMS.AiAssistant.AiTools;
using EPiServer.Logging;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Reads TotalActiveUsers from the third total value (index 2), so it depends on
    /// CreateTrafficPerformanceMetrics placing that metric third. If fewer than three totals come
    /// back, ElementAtOrDefault yields null and ParseIntMetric receives null.
    /// </summary>
    public async Task<GetDemographicPerformanceApiResults> GetDemographicPerformanceAsync(GetDemographicPerformanceApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken = default)
    {
        var dimension = GoogleAnalyticsConstants.DemographicDimensions.ToGoogleDimension(request.Dimension);
        var metrics = CreateTrafficPerformanceMetrics();
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = dimension } },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Metrics = { metrics },
            MetricAggregations = { MetricAggregation.Total },
            Limit = request.Limit
        };

        // Sessions descending decides the order, and the dimension value breaks ties so rows with
        // equal session counts still come back in a fixed order.
        reportRequest.OrderBys.Add(CreateMetricOrderBy("sessions", desc: true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy(dimension));

        var response = await RunReportAsync(client, reportRequest, cancellationToken);
        // Totals is filled because of the Total aggregation. An empty list gives null here, and
        // the null-conditional reads below then pass null to the parser.
        var totals = response.Totals.FirstOrDefault();

        return new GetDemographicPerformanceApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            Dimension = request.Dimension,
            TotalActiveUsers = ParseIntMetric(totals?.MetricValues.ElementAtOrDefault(2)?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Take(request.Limit)
                .Select(row =>
                {
                    // Take(request.Limit) caps the list again after rows without values were
                    // filtered out. PopulateTrafficPerformanceMetrics then copies this row's
                    // metric values onto the item.
                    var item = new DemographicPerformanceApiItem { DimensionValue = row.DimensionValues[0].Value };
                    PopulateTrafficPerformanceMetrics(item, row);
                    return item;
                })
                .ToList()
        };
    }

    /// <summary>
    /// Requests a single metric, so the first total value and each row's first metric value both
    /// belong to that metric.
    /// </summary>
    public async Task<GetDemographicDistributionApiResults> GetDemographicDistributionAsync(GetDemographicDistributionApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken = default)
    {
        var dimension = GoogleAnalyticsConstants.DemographicDimensions.ToGoogleDimension(request.Dimension);
        var metric = CreateDemographicMetric(request.Metric);
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = dimension } },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            Metrics = { metric },
            MetricAggregations = { MetricAggregation.Total },
            Limit = request.Limit
        };

        // Orders by the raw request.Metric name while the request's metric comes from
        // CreateDemographicMetric. Both must resolve to the same API name for this ordering to
        // match the returned column.
        reportRequest.OrderBys.Add(CreateMetricOrderBy(request.Metric, desc: true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy(dimension));

        var response = await RunReportAsync(client, reportRequest, cancellationToken);
        var totals = response.Totals.FirstOrDefault();

        return new GetDemographicDistributionApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            Dimension = request.Dimension,
            Metric = request.Metric,
            Total = ParseDecimalMetric(totals?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new DemographicDistributionApiItem
                {
                    DimensionValue = row.DimensionValues[0].Value,
                    Value = ParseDecimalMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Uses fixed names, landingPage and sessions, so the request only varies in property, filter,
    /// date range and limit.
    /// </summary>
    public async Task<GetLandingPageDistributionApiResults> GetLandingPageDistributionAsync(GetLandingPageDistributionApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken = default)
    {
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions = { new Dimension { Name = "landingPage" } },
            Metrics = { new Metric { Name = "sessions" } },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges = { request.DateRange },
            MetricAggregations = { MetricAggregation.Total },
            Limit = request.Limit
        };

        reportRequest.OrderBys.Add(CreateMetricOrderBy("sessions", desc: true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("landingPage"));

        var response = await RunReportAsync(client, reportRequest, cancellationToken);
        // With a single metric, the first total value is the session count summed over all landing
        // pages, not only over the rows returned.
        var totals = response.Totals.FirstOrDefault();

        return new GetLandingPageDistributionApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            TotalSessions = ParseIntMetric(totals?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new LandingPageDistributionApiItem
                {
                    LandingPage = row.DimensionValues[0].Value,
                    Sessions = ParseIntMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Realtime reports take no date range, so AddLast30MinutesRange supplies the window. The page
    /// title filter narrows rows to one page as well as the stream and country.
    /// </summary>
    public async Task<GetPageRealtimeBreakdownApiResults> GetPageRealtimeBreakdownAsync(GetPageRealtimeBreakdownApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken = default)
    {
        var dimensions = new[] { request.Dimension };
        var reportRequest = new RunRealtimeReportRequest
        {
            Property = ToProperty(request.PropertyId),
            ReturnPropertyQuota = true,
            Dimensions = { dimensions.Select(name => new Dimension { Name = name }) },
            Metrics = { new Metric { Name = "activeUsers" } },
            DimensionFilter = CreatePageTitleFilter(request.DataStreamId, request.CountryId, request.PageTitle)
        };

        AddLast30MinutesRange(reportRequest);
        reportRequest.MetricAggregations.Add(MetricAggregation.Total);
        reportRequest.Limit = request.Limit;
        reportRequest.OrderBys.Add(CreateMetricOrderBy("activeUsers", desc: true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy(dimensions[0]));

        // The throttle supplies its own token to the client call, while the caller's token is
        // passed to the throttle.
        var response = await GoogleAnalyticsPropertyThrottle.RunAsync(
            reportRequest.Property,
            throttleCancellationToken => client.RunRealtimeReportAsync(reportRequest, cancellationToken: throttleCancellationToken),
            cancellationToken);

        // Maps each returned header name to its column position, ignoring case, so the requested
        // dimension can be found whatever column it lands in.
        var dimensionIndexes = response.DimensionHeaders
            .Select((header, index) => (header.Name, index))
            .ToDictionary(pair => pair.Name, pair => pair.index, StringComparer.OrdinalIgnoreCase);

        var totals = response.Totals.FirstOrDefault();
        var total = ParseLongMetric(totals?.MetricValues.FirstOrDefault()?.Value);

        // If the API did not return the requested dimension as a header, the result carries only
        // quota and the total, with no items. For example, asking for "city" when the headers lack
        // it gives Items left at its default.
        if (dimensions.Length == 0 || dimensions.Any(name => !dimensionIndexes.ContainsKey(name)))
        {
            return new GetPageRealtimeBreakdownApiResults
            {
                PropertyQuota = ToPropertyQuota(response.PropertyQuota),
                Total = total
            };
        }

        // Rows are dropped if any dimension value starts with "RESERVED_". Items are then sorted
        // again locally by value descending, and ordinally by dimension value on ties, so the
        // output order is fixed. For example, (b, 5), (a, 5), (c, 9) become c, a, b.
        var dimensionPositions = dimensions.Select(name => dimensionIndexes[name]).ToArray();
        // The highest needed column position plus one is the minimum number of dimension values a
        // row must hold. With the dimension at position 0, a row needs at least one value.
        var requiredDimensionCount = dimensionPositions.Max() + 1;
        var items = response.Rows
            .Where(row => row.DimensionValues.Count >= requiredDimensionCount)
            .Where(row => !row.DimensionValues.Any(value => value.Value.StartsWith("RESERVED_", StringComparison.Ordinal)))
            .Select(row => new PageRealtimeMetricApiItem
            {
                DimensionValue = row.DimensionValues[dimensionPositions[0]].Value,
                Value = ParseLongMetric(row.MetricValues[0].Value)
            })
            .OrderByDescending(item => item.Value)
            .ThenBy(item => item.DimensionValue, StringComparer.Ordinal)
            .ToList();

        return new GetPageRealtimeBreakdownApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Total = total,
            Items = items
        };
    }
}
