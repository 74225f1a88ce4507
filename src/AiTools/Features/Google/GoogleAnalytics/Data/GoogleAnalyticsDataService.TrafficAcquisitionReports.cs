/*
 * Runs traffic-acquisition reports against the Google Analytics Data API and turns the responses
 * into result objects. Each Run method builds one RunReportRequest through CreateReportRequest
 * from a property, dimensions, metrics, a combined dimension filter and one date range. It sends
 * the request with RunReportAsync, parses the rows into items and copies the response's property
 * quota into the result. Trend reports fill periods that have no rows, the hourly report always
 * returns 24 hours, and the performance reports page with Offset and Limit and ask for a totals
 * row. The source/medium trend makes two calls: the first picks the top pairs and the second
 * splits only those pairs by period.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Google.Analytics.Data.V1Beta;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Builds one time series of all traffic metrics for the chosen period type, with stream,
    /// country and optional channel-group filters applied before the API aggregates.
    /// </summary>
    private static async Task<GetTrafficAcquisitionOverviewTrendApiResults> RunTrafficAcquisitionOverviewTrendAsync(GetTrafficAcquisitionOverviewTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        RunReportRequest reportRequest = CreateReportRequest(request.PropertyId,
            [GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType)],
            CreateTrafficPerformanceMetrics(),
            CreateTrafficAcquisitionFilter(request.DataStreamId, request.CountryId, request.ChannelGroup),
            [request.DateRange]);
        // A high row cap lets a long range split by day come back in one response, so periods are
        // not cut off before gap filling.
        reportRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);
        // Rows are keyed by their period start date, and each period without a row gets an item
        // that carries only its DateRange and Date with no metrics, so the series has no gaps.
        IEnumerable<TrafficAcquisitionOverviewTrendApiItem> items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(request.DateRange.StartDate, request.DateRange.EndDate, request.PeriodType,
            ParseOverviewTrendItems(response, request.PeriodType), item => item.Date, period => new TrafficAcquisitionOverviewTrendApiItem
            {
                DateRange = period,
                Date = period.FromDate
            });

        return new GetTrafficAcquisitionOverviewTrendApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items = items
        };
    }

    /// <summary>
    /// Builds a 24-slot hourly profile of a single metric over the range; channel group is never
    /// filtered here because null is passed.
    /// </summary>
    private static async Task<GetTrafficTimeDistributionApiResults> RunTrafficTimeDistributionAsync(GetTrafficTimeDistributionApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // Only one metric is requested, and ParseTrafficTimeDistributionItems relies on that by
        // always reading MetricValues[0].
        RunReportRequest reportRequest = CreateReportRequest(request.PropertyId,
            ["hour"],
            [CreateTrafficPerformanceMetric(request.Metric)],
            CreateTrafficAcquisitionFilter(request.DataStreamId, request.CountryId, null),
            [request.DateRange]);
        // Orders hours numerically so that "10" does not sort before "2"; the parser reshapes by
        // hour anyway.
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy("hour", false));

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);
        DateTime startDate = GoogleAnalyticsDateTimeHelper.ParseInputDate(request.DateRange.StartDate);
        DateTime endDate = GoogleAnalyticsDateTimeHelper.ParseInputDate(request.DateRange.EndDate);
        // The day count is inclusive, so 1 to 7 of a month gives 6 + 1 = 7 days. An end date
        // before the start is clamped to 1, which keeps the per-day division from dividing by zero
        // or by a negative number.
        int days = Math.Max(1, (endDate - startDate).Days + 1);
        List<TrafficTimeDistributionApiItem> items = ParseTrafficTimeDistributionItems(response, days).ToList();

        return new GetTrafficTimeDistributionApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            Items = items
        };
    }

    /// <summary>
    /// Runs two queries: the first ranks source/medium pairs by the selected metric and keeps
    /// request.Limit of them, and the second fetches a per-period trend for just those pairs.
    /// </summary>
    private static async Task<GetTrafficAcquisitionSourceMediumOverviewTrendApiResults> RunSourceMediumOverviewTrendAsync(GetTrafficAcquisitionSourceMediumOverviewTrendApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        // Stream, country and channel-group conditions shared by both queries.
        FilterExpression baseFilter = CreateTrafficAcquisitionFilter(request.DataStreamId, request.CountryId, request.ChannelGroup);

        // Exact source and medium filters from the request; no search text applies to this report.
        FilterExpression sourceMediumFilter = CombineDimensionFilters(baseFilter, CreateSourceMediumFilter(request.Source, request.Medium, searchText: null));
        global::Google.Analytics.Data.V1Beta.Metric selectedMetric = CreateTrafficPerformanceMetric(request.Metric);
        RunReportRequest topSourceMediumReportRequest = CreateReportRequest(request.PropertyId,
            ["sessionSource", "sessionMedium"],
            [selectedMetric],
            sourceMediumFilter,
            [request.DateRange]);
        topSourceMediumReportRequest.Limit = request.Limit;
        // Descending by the metric picks the top pairs, and the source and medium tie-breakers
        // keep the chosen set the same when metric values are equal.
        topSourceMediumReportRequest.OrderBys.Add(CreateMetricOrderBy(request.Metric, true));
        topSourceMediumReportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource", false));
        topSourceMediumReportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionMedium", false));

        RunReportResponse topSourceMediumReport = await RunReportAsync(client, topSourceMediumReportRequest, cancellationToken);
        // Source and Medium are read by position, so they depend on the dimension order given in
        // the request just above.
        List<TrafficAcquisitionSourceMediumApiItem> sourceMediumItems = topSourceMediumReport.Rows
            .Where(row => row.DimensionValues.Count >= 2 && row.MetricValues.Count > 0)
            .Select(row => new TrafficAcquisitionSourceMediumApiItem
            {
                Source = row.DimensionValues[0].Value,
                Medium = row.DimensionValues[1].Value
            })
            .ToList();

        // When no pair matches, the second query is skipped and an empty result carries only the
        // first call's quota and currency.
        if (sourceMediumItems.Count == 0)
        {
            return new GetTrafficAcquisitionSourceMediumOverviewTrendApiResults
            {
                PropertyQuota = ToPropertyQuota(topSourceMediumReport.PropertyQuota),
                CurrencyCode = topSourceMediumReport.Metadata?.CurrencyCode ?? string.Empty,
                Items = Array.Empty<TrafficAcquisitionSourceMediumTrendApiItem>()
            };
        }

        // Keeps every original condition and adds a restriction to the selected pairs, so the
        // trend covers exactly the ranked set.
        FilterExpression filter = CombineDimensionFilters(sourceMediumFilter, CreateSourceMediumFilter(sourceMediumItems));

        RunReportRequest reportRequest = CreateReportRequest(request.PropertyId,
            ["sessionSource", "sessionMedium", GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType)],
            [selectedMetric],
            filter,
            [request.DateRange]);
        // The same high cap as the overview trend, because the row count here grows as pairs times
        // periods.
        reportRequest.Limit = GoogleAnalyticsConstants.ReportLimits.MaxReportRows;

        string periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionSource", false));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("sessionMedium", false));
        // Rows arrive grouped by pair and ordered by period within each pair; the period dimension
        // is sorted numerically.
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);
        // Both calls consumed quota, so their quota snapshots are merged. Currency prefers the
        // second response and falls back to the first.
        return new GetTrafficAcquisitionSourceMediumOverviewTrendApiResults
        {
            PropertyQuota = GoogleAnalyticsPropertyQuotaMerger.Merge(ToPropertyQuota(topSourceMediumReport.PropertyQuota), ToPropertyQuota(response.PropertyQuota)),
            CurrencyCode = response.Metadata?.CurrencyCode ?? topSourceMediumReport.Metadata?.CurrencyCode ?? string.Empty,
            Items = ParseSourceMediumTrendItems(response, request.PeriodType, request.DateRange, sourceMediumItems)
        };
    }

    /// <summary>
    /// Returns one page of channel groups with all traffic metrics, an optional contains-search on
    /// the channel name and the chosen sort.
    /// </summary>
    private static async Task<GetTrafficAcquisitionChannelPerformanceApiResults> RunChannelPerformanceAsync(GetTrafficAcquisitionChannelPerformanceApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        global::Google.Analytics.Data.V1Beta.Metric[] trafficMetrics = CreateTrafficPerformanceMetrics();
        RunReportRequest reportRequest = CreateReportRequest(request.PropertyId,
            ["sessionDefaultChannelGroup"],
            trafficMetrics,
            CreateTrafficAcquisitionSearchFilter(request.DataStreamId, request.CountryId, request.SearchText, "sessionDefaultChannelGroup"),
            [request.DateRange]);
        reportRequest.Offset = request.Offset;
        reportRequest.Limit = request.Limit;
        // Asks the API for a totals row across all matching rows, which is read from
        // response.Totals. RowCount reports every matching row, not only this page.
        reportRequest.MetricAggregations.Add(MetricAggregation.Total);
        reportRequest.OrderBys.AddRange(CreateChannelPerformanceOrderBys(request));

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);
        return new GetTrafficAcquisitionChannelPerformanceApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            RowCount = response.RowCount,
            Total = ParseMetrics(response.Totals.FirstOrDefault(), response.MetricHeaders),
            Items = ParseChannelPerformanceItems(response)
        };
    }

    /// <summary>
    /// Returns one page of source/medium pairs. Exact source, medium and channel filters combine
    /// with a search that matches either field.
    /// </summary>
    private static async Task<GetTrafficAcquisitionSourceMediumPerformanceApiResults> RunSourceMediumPerformanceAsync(GetTrafficAcquisitionSourceMediumPerformanceApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        global::Google.Analytics.Data.V1Beta.Metric[] trafficMetrics = CreateTrafficPerformanceMetrics();
        FilterExpression filter = CreateTrafficAcquisitionFilter(request.DataStreamId, request.CountryId, request.ChannelGroup);
        filter = CombineDimensionFilters(filter, CreateSourceMediumFilter(request.Source, request.Medium, request.SearchText));
        RunReportRequest reportRequest = CreateReportRequest(request.PropertyId,
            ["sessionSource", "sessionMedium"],
            trafficMetrics,
            filter,
            [request.DateRange]);
        reportRequest.Offset = request.Offset;
        reportRequest.Limit = request.Limit;
        reportRequest.MetricAggregations.Add(MetricAggregation.Total);
        reportRequest.OrderBys.AddRange(CreateSourceMediumPerformanceOrderBys(request));

        RunReportResponse response = await RunReportAsync(client, reportRequest, cancellationToken);
        return new GetTrafficAcquisitionSourceMediumPerformanceApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            RowCount = response.RowCount,
            Total = ParseMetrics(response.Totals.FirstOrDefault(), response.MetricHeaders),
            Items = ParseSourceMediumPerformanceItems(response)
        };
    }

    /// <summary>
    /// Shared request builder. The collection initializers append to the request's repeated fields,
    /// and a null filter leaves DimensionFilter empty so the report is unfiltered.
    /// </summary>
    private static RunReportRequest CreateReportRequest(string propertyId, IEnumerable<string> dimensions, IEnumerable<global::Google.Analytics.Data.V1Beta.Metric> metrics, FilterExpression? filter, IEnumerable<global::Google.Analytics.Data.V1Beta.DateRange> dateRanges)
    {
        var request = new RunReportRequest
        {
            Property = ToProperty(propertyId),
            Dimensions = { dimensions.Select(name => new Dimension { Name = name }) },
            Metrics = { metrics },
            DimensionFilter = filter,
            DateRanges = { dateRanges }
        };

        return request;
    }

    /// <summary>
    /// Picks one metric by exact, case-sensitive name from the standard set. First throws
    /// InvalidOperationException when no metric matches, so callers must pass a name from that set.
    /// </summary>
    private static global::Google.Analytics.Data.V1Beta.Metric CreateTrafficPerformanceMetric(string metricName)
    {
        return CreateTrafficPerformanceMetrics().First(metric => string.Equals(metric.Name, metricName, StringComparison.Ordinal));
    }

    /// <summary>
    /// A blank or whitespace channel group adds no condition. Otherwise the trimmed value joins the
    /// stream and country filter.
    /// </summary>
    private static FilterExpression? CreateTrafficAcquisitionFilter(string dataStreamId, string countryId, string? channelGroup)
    {
        return CombineDimensionFilters(CreateDimensionFilter(dataStreamId, countryId), string.IsNullOrWhiteSpace(channelGroup) ? null : CreateChannelGroupFilter(channelGroup.Trim()));
    }

    /// <summary>
    /// Matches sessionDefaultChannelGroup against any of the given values, ignoring case.
    /// </summary>
    private static FilterExpression CreateChannelGroupFilter(IEnumerable<string> channelGroups)
    {
        var inListFilter = new Filter.Types.InListFilter
        {
            CaseSensitive = false
        };
        inListFilter.Values.AddRange(channelGroups);

        return new FilterExpression
        {
            Filter = new Filter
            {
                FieldName = "sessionDefaultChannelGroup",
                InListFilter = inListFilter
            }
        };
    }

    /// <summary>
    /// Same as CreateTrafficAcquisitionFilter, but blank search text is dropped and non-blank text
    /// becomes a trimmed contains-filter on the given dimension.
    /// </summary>
    private static FilterExpression? CreateTrafficAcquisitionSearchFilter(string dataStreamId, string countryId, string? searchText, string dimension)
    {
        return CombineDimensionFilters(CreateDimensionFilter(dataStreamId, countryId), string.IsNullOrWhiteSpace(searchText) ? null : CreateContainsDimensionFilter(dimension, searchText.Trim()));
    }

    /// <summary>
    /// Combines up to three conditions with AND: exact source, exact medium, and search text that
    /// may appear in either source or medium. For example, source "google" with search "cpc" gives
    /// AND(source filter, OR(source contains "cpc", medium contains "cpc")).
    /// </summary>
    private static FilterExpression? CreateSourceMediumFilter(string? source, string? medium, string? searchText)
    {
        List<FilterExpression> filters = [];

        if (!string.IsNullOrWhiteSpace(source))
        {
            filters.Add(CreateStringDimensionFilter("sessionSource", source.Trim(), true));
        }

        if (!string.IsNullOrWhiteSpace(medium))
        {
            filters.Add(CreateStringDimensionFilter("sessionMedium", medium.Trim(), true));
        }

        if (!string.IsNullOrWhiteSpace(searchText))
        {
            filters.Add(new FilterExpression
            {
                OrGroup = new FilterExpressionList
                {
                    Expressions =
                    {
                        CreateContainsDimensionFilter("sessionSource", searchText.Trim()),
                        CreateContainsDimensionFilter("sessionMedium", searchText.Trim())
                    }
                }
            });
        }

        // No conditions give null so the caller adds no filter. A single condition is returned as
        // is, without a one-item AND group.
        return filters.Count switch
        {
            0 => null,
            1 => filters[0],
            _ => new FilterExpression
            {
                AndGroup = new FilterExpressionList
                {
                    Expressions = { filters }
                }
            }
        };
    }

    /// <summary>
    /// When the primary sort is a metric, the channel name is added as a tie-breaker so rows with
    /// equal values keep a stable order across pages; the tie-breaker uses the same direction.
    /// </summary>
    private static IEnumerable<OrderBy> CreateChannelPerformanceOrderBys(GetTrafficAcquisitionChannelPerformanceApiRequest request)
    {
        List<OrderBy> orderBys = [CreateTrafficAcquisitionPrimaryOrderBy(request.SortBy, request.SortDesc)];
        if (request.SortBy != "channelGroup")
        {
            orderBys.Add(CreateDimensionOrderBy("sessionDefaultChannelGroup", request.SortDesc));
        }

        return orderBys;
    }

    /// <summary>
    /// Adds source and then medium as tie-breakers, skipping whichever is already the primary key;
    /// sorting by source therefore adds only medium.
    /// </summary>
    private static IEnumerable<OrderBy> CreateSourceMediumPerformanceOrderBys(GetTrafficAcquisitionSourceMediumPerformanceApiRequest request)
    {
        List<OrderBy> orderBys = [CreateTrafficAcquisitionPrimaryOrderBy(request.SortBy, request.SortDesc)];
        if (request.SortBy != "source")
        {
            orderBys.Add(CreateDimensionOrderBy("sessionSource", request.SortDesc));
        }

        if (request.SortBy != "medium")
        {
            orderBys.Add(CreateDimensionOrderBy("sessionMedium", request.SortDesc));
        }

        return orderBys;
    }

    /// <summary>
    /// Maps a sortBy name to a dimension or metric ordering. Any other name, including null, falls
    /// back to sessions, so "clicks" sorts by sessions.
    /// </summary>
    private static OrderBy CreateTrafficAcquisitionPrimaryOrderBy(string sortBy, bool sortDesc)
    {
        return sortBy switch
        {
            "channelGroup" => CreateDimensionOrderBy("sessionDefaultChannelGroup", sortDesc),
            "source" => CreateDimensionOrderBy("sessionSource", sortDesc),
            "medium" => CreateDimensionOrderBy("sessionMedium", sortDesc),
            "totalUsers" => CreateMetricOrderBy("totalUsers", sortDesc),
            "activeUsers" => CreateMetricOrderBy("activeUsers", sortDesc),
            "engagedSessions" => CreateMetricOrderBy("engagedSessions", sortDesc),
            "sessionKeyEventRate" => CreateMetricOrderBy("sessionKeyEventRate", sortDesc),
            "averageSessionDuration" => CreateMetricOrderBy("averageSessionDuration", sortDesc),
            "bounceRate" => CreateMetricOrderBy("bounceRate", sortDesc),
            "newUsers" => CreateMetricOrderBy("newUsers", sortDesc),
            "keyEvents" => CreateMetricOrderBy("keyEvents", sortDesc),
            "purchaseRevenue" => CreateMetricOrderBy("purchaseRevenue", sortDesc),
            "totalRevenue" => CreateMetricOrderBy("totalRevenue", sortDesc),
            "engagementRate" => CreateMetricOrderBy("engagementRate", sortDesc),
            "eventCount" => CreateMetricOrderBy("eventCount", sortDesc),
            "eventCountPerUser" => CreateMetricOrderBy("eventCountPerUser", sortDesc),
            "userKeyEventRate" => CreateMetricOrderBy("userKeyEventRate", sortDesc),
            "eventValue" => CreateMetricOrderBy("eventValue", sortDesc),
            _ => CreateMetricOrderBy("sessions", sortDesc)
        };
    }

    /// <summary>
    /// Builds one item per date-range row. If the response has no date-range dimension, every row
    /// is filtered out and the list is empty.
    /// </summary>
    private static IEnumerable<TrafficAcquisitionOverviewApiItem> ParseOverviewItems(RunReportResponse response)
    {
        Dictionary<string, int> dimensions = CreateDimensionIndexes(response);
        return response.Rows
            .Where(row => dimensions.ContainsKey(DateRangeDimensionName) && row.DimensionValues.Count > dimensions[DateRangeDimensionName])
            .Select(row =>
            {
                var item = new TrafficAcquisitionOverviewApiItem
                {
                    DateRangeName = row.DimensionValues[dimensions[DateRangeDimensionName]].Value
                };
                PopulateMetrics(item, row, response.MetricHeaders);
                return item;
            })
            .ToList();
    }

    /// <summary>
    /// Parses each hour dimension value as an integer and sums the first metric per hour, so
    /// duplicate rows for one hour are added together.
    /// </summary>
    private static IEnumerable<TrafficTimeDistributionApiItem> ParseTrafficTimeDistributionItems(RunReportResponse response, int days)
    {
        Dictionary<string, int> dimensions = CreateDimensionIndexes(response);
        if (!dimensions.TryGetValue("hour", out int hourIndex))
        {
            return Array.Empty<TrafficTimeDistributionApiItem>();
        }

        Dictionary<int, decimal> valuesByHour = response.Rows
            .Where(row => row.DimensionValues.Count > hourIndex && row.MetricValues.Count > 0)
            .GroupBy(row => ParseIntMetric(row.DimensionValues[hourIndex].Value))
            .ToDictionary(group => group.Key, group => group.Sum(row => ParseDecimalMetric(row.MetricValues[0].Value)));

        // Always emits hours 0 to 23. Hours with no data get 0 through TryGetValue's default, and
        // parsed hours outside that range are dropped. For example, a total of 140 over 7 days
        // gives an AveragePerDay of 20.00.
        return Enumerable.Range(0, 24)
            .Select(hour =>
            {
                valuesByHour.TryGetValue(hour, out decimal value);
                return new TrafficTimeDistributionApiItem
                {
                    Hour = hour,
                    TotalValue = value,
                    AveragePerDay = decimal.Round(value / days, 2)
                };
            })
            .ToList();
    }

    /// <summary>
    /// Converts each period value into its date range and start date. With no period dimension in
    /// the response, it returns an empty list.
    /// </summary>
    private static IEnumerable<TrafficAcquisitionOverviewTrendApiItem> ParseOverviewTrendItems(RunReportResponse response, Dorvatix.CMS.AiAssistant.Data.Types.GscPeriodType periodType)
    {
        Dictionary<string, int> dimensions = CreateDimensionIndexes(response);
        string periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);
        if (!dimensions.ContainsKey(periodDimension))
        {
            return Array.Empty<TrafficAcquisitionOverviewTrendApiItem>();
        }

        return response.Rows
            .Where(row => row.DimensionValues.Count > dimensions[periodDimension])
            .Select(row =>
            {
                var item = new TrafficAcquisitionOverviewTrendApiItem
                {
                    DateRange = GetTrendDateRange(row.DimensionValues[dimensions[periodDimension]].Value, periodType),
                    Date = ParsePeriodStart(row.DimensionValues[dimensions[periodDimension]].Value, periodType)
                };
                PopulateMetrics(item, row, response.MetricHeaders);
                return item;
            })
            .OrderBy(item => item.DateRange.FromDate)
            .ToList();
    }

    /// <summary>
    /// Builds one item per channel-group row and keeps the API's order, which already follows the
    /// requested sort.
    /// </summary>
    private static IEnumerable<TrafficAcquisitionChannelPerformanceApiItem> ParseChannelPerformanceItems(RunReportResponse response)
    {
        Dictionary<string, int> dimensions = CreateDimensionIndexes(response);
        return response.Rows
            .Where(row => dimensions.ContainsKey("sessionDefaultChannelGroup") && row.DimensionValues.Count > dimensions["sessionDefaultChannelGroup"])
            .Select(row =>
            {
                var item = new TrafficAcquisitionChannelPerformanceApiItem
                {
                    ChannelGroup = row.DimensionValues[dimensions["sessionDefaultChannelGroup"]].Value
                };
                PopulateMetrics(item, row, response.MetricHeaders);
                return item;
            })
            .ToList();
    }

}
