/*
 * Builds and runs Google Analytics Data API reports for one property and maps each response into a
 * results object with property quota, totals and one item per row. Every public method follows the
 * same path: it fills a RunReportRequest with the property, dimensions, metrics, filters and date
 * range from the request, adds sort orders, awaits RunReportAsync, and then projects the response.
 * Each request asks for a Total metric aggregation so the response carries a totals row, and the
 * first metric of that row becomes the results total. Rows lacking the values read by index are
 * skipped rather than throwing.
 */
using Google.Analytics.Data.V1Beta;
using Google.Protobuf.Collections;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Reports how many key events each event name produced in the requested date range, returning
    /// up to request.Limit rows plus the overall key event total.
    /// </summary>
    public async Task<GetKeyEventContributionApiResults> GetKeyEventContributionAsync(
        GetKeyEventContributionApiRequest request,
        global::Google.Analytics.Data.V1Beta.BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The stream/country filter is combined with an isKeyEvent equals "true" match
        // (case-insensitive), so only events flagged as key events are counted.
        global::Google.Analytics.Data.V1Beta.RunReportRequest apiRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new global::Google.Analytics.Data.V1Beta.Dimension
                {
                    Name = "eventName"
                }
            },
            Metrics =
            {
                new global::Google.Analytics.Data.V1Beta.Metric
                {
                    Name = "keyEvents"
                }
            },
            DimensionFilter = CombineDimensionFilters(
                CreateDimensionFilter(request.DataStreamId, request.CountryId),
                CreateStringDimensionFilter(
                    dimension: "isKeyEvent",
                    value: "true",
                    caseSensitive: false)),
            DateRanges =
            {
                request.DateRange
            },
            MetricAggregations =
            {
                global::Google.Analytics.Data.V1Beta.MetricAggregation.Total
            },
            Limit = request.Limit
        };

        // Order bys apply in sequence: highest keyEvents first, and rows with equal counts fall
        // back to event name A to Z, which keeps ties in a repeatable order.
        apiRequest.OrderBys.Add(CreateMetricOrderBy("keyEvents", desc: true));
        apiRequest.OrderBys.Add(CreateDimensionOrderBy("eventName", desc: false));

        // The cancellation token is passed straight through, so cancelling the caller cancels the
        // API call.
        global::Google.Analytics.Data.V1Beta.RunReportResponse response =
            await RunReportAsync(client, apiRequest, cancellationToken);

        // With a single metric, the first value of the first totals row is the keyEvents sum; if
        // no totals row comes back, null is handed to ParseIntMetric. The Where guards let the
        // projection index [0] without an out-of-range exception.
        return new GetKeyEventContributionApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            TotalKeyEvents = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new KeyEventContributionApiItem
                {
                    EventName = row.DimensionValues[0].Value,
                    KeyEvents = ParseIntMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Returns one page of landing pages with the shared traffic performance metrics, optionally
    /// narrowed by search text, with paging by Limit and Offset and caller-chosen sort order.
    /// </summary>
    public async Task<GetLandingPagePerformanceApiResults> GetLandingPagePerformanceAsync(
        GetLandingPagePerformanceApiRequest request,
        global::Google.Analytics.Data.V1Beta.BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // The metric list is built once and reused: it is added to the request and later read back
        // by PopulateTrafficPerformanceMetrics, so both sides see the same metric set.
        IReadOnlyList<global::Google.Analytics.Data.V1Beta.Metric> performanceMetrics = CreateTrafficPerformanceMetrics();

        // Here the stream/country filter and the landing page search filter are combined into one
        // DimensionFilter.
        global::Google.Analytics.Data.V1Beta.RunReportRequest apiRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            DimensionFilter = CombineDimensionFilters(
                CreateDimensionFilter(request.DataStreamId, request.CountryId),
                CreateLandingPageSearchFilter(request.SearchText)),
            Dimensions =
            {
                new global::Google.Analytics.Data.V1Beta.Dimension
                {
                    Name = "landingPage"
                }
            },
            DateRanges =
            {
                request.DateRange
            },
            Metrics =
            {
                performanceMetrics
            },
            MetricAggregations =
            {
                global::Google.Analytics.Data.V1Beta.MetricAggregation.Total
            },
            Limit = request.Limit,
            Offset = request.Offset
        };

        // Sort orders come from the request through CreateLandingPagePerformanceOrderBys; the API
        // applies them in list order.
        apiRequest.OrderBys.AddRange(CreateLandingPagePerformanceOrderBys(request));

        global::Google.Analytics.Data.V1Beta.RunReportResponse response =
            await RunReportAsync(client, apiRequest, cancellationToken);

        // TotalSessions is read from the first metric of the totals row, so it reflects whichever
        // metric CreateTrafficPerformanceMetrics lists first. RowCount is the API's count of all
        // matching rows, not only this page, so a caller can compare Offset + Items.Count with it
        // to know whether more pages exist. CurrencyCode becomes an empty string when metadata or
        // its code is absent.
        return new GetLandingPagePerformanceApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            RowCount = response.RowCount,
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0)
                .Select(row =>
                {
                    // Only the dimension value is checked before indexing; the metric values are
                    // left to PopulateTrafficPerformanceMetrics.
                    LandingPagePerformanceApiItem item = new()
                    {
                        LandingPage = row.DimensionValues[0].Value
                    };

                    PopulateTrafficPerformanceMetrics(item, row);
                    return item;
                })
                .ToList()
        };
    }

    /// <summary>
    /// Breaks traffic down by one technology dimension chosen in the request, with the same
    /// metrics, paging and totals as the landing page report.
    /// </summary>
    public async Task<GetTechnologyPerformanceApiResults> GetTechnologyPerformanceAsync(
        GetTechnologyPerformanceApiRequest request,
        global::Google.Analytics.Data.V1Beta.BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // An enum value outside the three handled cases throws ArgumentOutOfRangeException before
        // any request is built or sent.
        string dimensionName = request.Dimension switch
        {
            TechnologyPerformanceDimension.Browser => "browser",
            TechnologyPerformanceDimension.OperatingSystem => "operatingSystem",
            TechnologyPerformanceDimension.ScreenResolution => "screenResolution",
            _ => throw new ArgumentOutOfRangeException(nameof(request.Dimension))
        };

        IReadOnlyList<global::Google.Analytics.Data.V1Beta.Metric> performanceMetrics = CreateTrafficPerformanceMetrics();

        global::Google.Analytics.Data.V1Beta.RunReportRequest apiRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new global::Google.Analytics.Data.V1Beta.Dimension
                {
                    Name = dimensionName
                }
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges =
            {
                request.DateRange
            },
            Metrics =
            {
                performanceMetrics
            },
            MetricAggregations =
            {
                global::Google.Analytics.Data.V1Beta.MetricAggregation.Total
            },
            Limit = request.Limit,
            Offset = request.Offset
        };

        // SortBy is compared with ordinal, case-sensitive equality: "value" or the dimension name
        // itself (for example "browser" when Dimension is Browser) sorts by the dimension,
        // "sessions" sorts by that metric, and anything else, including "Sessions", throws
        // ArgumentException before the API is called.
        apiRequest.OrderBys.Add(
            request.SortBy == "value" || request.SortBy == dimensionName
                ? CreateDimensionOrderBy(dimensionName, request.SortDesc)
                : request.SortBy == "sessions"
                    ? CreateMetricOrderBy("sessions", request.SortDesc)
                    : throw new ArgumentException(
                        $"Unsupported technology performance sort field: {request.SortBy}",
                        nameof(request.SortBy)));
        // When the primary key is sessions, rows with equal session counts are then ordered by the
        // dimension value in the same direction as the primary sort.
        apiRequest.OrderBys.Add(CreateDimensionOrderBy(dimensionName, request.SortDesc));

        global::Google.Analytics.Data.V1Beta.RunReportResponse response =
            await RunReportAsync(client, apiRequest, cancellationToken);

        // Dimension echoes the API field name chosen above, so a consumer knows which breakdown
        // the Value fields hold.
        return new GetTechnologyPerformanceApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            RowCount = response.RowCount,
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            Dimension = dimensionName,
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0)
                .Select(row =>
                {
                    TechnologyPerformanceApiItem item = new()
                    {
                        Value = row.DimensionValues[0].Value
                    };

                    PopulateTrafficPerformanceMetrics(item, row);
                    return item;
                })
                .ToList()
        };
    }

    /// <summary>
    /// Counts page views per device category for a single page path, with the overall view total.
    /// </summary>
    public async Task<GetPageDeviceCategoriesApiResults> GetPageDeviceCategoriesAsync(
        GetPageDeviceCategoriesApiRequest request,
        global::Google.Analytics.Data.V1Beta.BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        // No Limit or Offset is set on this request, so the API's default row limit applies.
        global::Google.Analytics.Data.V1Beta.RunReportRequest apiRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new global::Google.Analytics.Data.V1Beta.Dimension
                {
                    Name = "deviceCategory"
                }
            },
            Metrics =
            {
                new global::Google.Analytics.Data.V1Beta.Metric
                {
                    Name = "screenPageViews"
                }
            },
            DimensionFilter = CreatePageDimensionFilter(request.DataStreamId, request.CountryId, request.PagePath),
            DateRanges =
            {
                request.DateRange
            },
            MetricAggregations =
            {
                global::Google.Analytics.Data.V1Beta.MetricAggregation.Total
            }
        };

        // Most viewed device category comes first; equal counts are ordered by category name A to
        // Z.
        apiRequest.OrderBys.Add(CreateMetricOrderBy("screenPageViews", desc: true));
        apiRequest.OrderBys.Add(CreateDimensionOrderBy("deviceCategory", desc: false));

        global::Google.Analytics.Data.V1Beta.RunReportResponse response =
            await RunReportAsync(client, apiRequest, cancellationToken);

        return new GetPageDeviceCategoriesApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            TotalViews = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new PageDeviceCategoryApiItem
                {
                    DeviceCategory = row.DimensionValues[0].Value,
                    Views = ParseIntMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Returns sessions per default channel group, up to request.Limit rows, with the session total
    /// for the filtered range.
    /// </summary>
    public async Task<GetTrafficSourcesApiResults> GetTrafficSourcesAsync(
        GetTrafficSourcesApiRequest request,
        global::Google.Analytics.Data.V1Beta.BetaAnalyticsDataClient client,
        CancellationToken cancellationToken)
    {
        global::Google.Analytics.Data.V1Beta.RunReportRequest apiRequest = new()
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new global::Google.Analytics.Data.V1Beta.Dimension
                {
                    Name = "sessionDefaultChannelGroup"
                }
            },
            Metrics =
            {
                new global::Google.Analytics.Data.V1Beta.Metric
                {
                    Name = "sessions"
                }
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges =
            {
                request.DateRange
            },
            MetricAggregations =
            {
                global::Google.Analytics.Data.V1Beta.MetricAggregation.Total
            },
            Limit = request.Limit
        };

        // Busiest channel first; channels with the same session count are ordered by name A to Z.
        apiRequest.OrderBys.Add(CreateMetricOrderBy(metricName: "sessions", desc: true));
        apiRequest.OrderBys.Add(CreateDimensionOrderBy(dimensionName: "sessionDefaultChannelGroup", desc: false));

        global::Google.Analytics.Data.V1Beta.RunReportResponse response =
            await RunReportAsync(client, apiRequest, cancellationToken);

        // Rows missing either a channel value or a sessions value are dropped before the [0]
        // indexing, so a partial row never raises an exception.
        return new GetTrafficSourcesApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            TotalSessions = ParseIntMetric(response.Totals.FirstOrDefault()?.MetricValues.FirstOrDefault()?.Value),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new TrafficSourceApiItem
                {
                    Channel = row.DimensionValues[0].Value,
                    Sessions = ParseIntMetric(row.MetricValues[0].Value)
                })
                .ToList()
        };
    }
}
