/*
 * Builds Google Analytics Data API requests for live and historical reports, runs each one through
 * GoogleAnalyticsPropertyThrottle keyed on the property resource name, and turns the response rows
 * into result models that also carry the property quota. The live reports give a device breakdown
 * with two range totals, and a 30-slot per-minute series. The historical reports give landing-page
 * overviews, gap-filled period trends, top events for one page, and traffic acquisition data,
 * which is fetched through RunTrafficTrendReportAsync and parsed by
 * TrafficAcquisitionReportParser. Shared helpers turn metric strings into numbers, using zero when
 * parsing fails, and map period dimension values to calendar ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;
using DateRange = Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.DateRange;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    /// <summary>
    /// Sends one live request with two named minute ranges and Total aggregation. With more than
    /// one range, each response row carries its range name in the column headed
    /// DateRangeDimensionName. The method reads both range totals from Totals or RESERVED_TOTAL
    /// rows, and builds the device list only from rows of the last_30_minutes range.
    /// </summary>
    private static async Task<GetRealtimeStatisticsApiResults> GetRealtimeStatisticsAsync(
        GetGoogleAnalyticsPropertyApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken
    )
    {
        var reportRequest = new RunRealtimeReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension
                {
                    Name = "deviceCategory",
                },
            },
            Metrics =
            {
                new Metric
                {
                    Name = "activeUsers",
                },
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            ReturnPropertyQuota = true,
            MetricAggregations =
            {
                MetricAggregation.Total,
            },
        };
        // The range names set here must match the literals "last_30_minutes" and "previousMinute"
        // used below. If they don't, the range lookups find nothing and both totals come out as 0.
        AddLast30MinutesRange(reportRequest);
        AddPreviousMinuteRange(reportRequest);

        // The cancellation token reaches the API call through the throttle's own token parameter,
        // so cancellation applies to the wrapped call.
        var reportResponse = await GoogleAnalyticsPropertyThrottle.RunAsync(
            reportRequest.Property,
            token => client.RunRealtimeReportAsync(reportRequest, token),
            cancellationToken
        );

        // Columns are found by header name rather than by position, so the code does not depend on
        // where the API puts the added range column. A missing header gives -1.
        var deviceCategoryDimensionIndex = reportResponse.DimensionHeaders
            .Select((header, index) => (Header: header, Index: index))
            .Where(item => item.Header.Name == "deviceCategory")
            .Select(item => item.Index)
            .DefaultIfEmpty(-1)
            .First();
        var dateRangeDimensionIndex = reportResponse.DimensionHeaders
            .Select((header, index) => (Header: header, Index: index))
            .Where(item => item.Header.Name == DateRangeDimensionName)
            .Select(item => item.Index)
            .DefaultIfEmpty(-1)
            .First();

        // If either index is -1, every row is dropped. The device breakdown is then empty and
        // FindRangeTotal can only find its values in Totals. The length check keeps the index
        // lookups below in bounds.
        var rangeRows = reportResponse.Rows
            .Where(row => deviceCategoryDimensionIndex >= 0 && dateRangeDimensionIndex >= 0 && row.DimensionValues.Count > Math.Max(deviceCategoryDimensionIndex, dateRangeDimensionIndex) && row.MetricValues.Count > 0)
            .ToList();
        var last30MinutesRows = rangeRows
            .Where(row => row.DimensionValues[dateRangeDimensionIndex].Value == "last_30_minutes")
            .ToList();
        // Both values are raw metric strings, or null when no total row matches. ParseIntMetric
        // turns null into 0.
        var previousMinute = FindRangeTotal("previousMinute", reportResponse.Totals, rangeRows, dateRangeDimensionIndex, deviceCategoryDimensionIndex);
        var last30Minutes = FindRangeTotal("last_30_minutes", reportResponse.Totals, rangeRows, dateRangeDimensionIndex, deviceCategoryDimensionIndex);
        // Synthetic rows whose device value starts with RESERVED_, such as the RESERVED_TOTAL rows
        // produced by Total aggregation, are removed so that only real categories remain. Sorting
        // is by users descending, then by name: mobile 12, desktop 12 and tablet 3 come out as
        // desktop, mobile, tablet.
        var deviceBreakdown = last30MinutesRows
            .Where(row => !row.DimensionValues[deviceCategoryDimensionIndex].Value.StartsWith("RESERVED_", StringComparison.Ordinal))
            .Select(row => new RealtimeDeviceModel
            {
                DeviceCategory = row.DimensionValues[deviceCategoryDimensionIndex].Value,
                ActiveUsers = ParseIntMetric(row.MetricValues[0].Value),
            })
            .OrderByDescending(device => device.ActiveUsers)
            .ThenBy(device => device.DeviceCategory)
            .ToList();

        return new GetRealtimeStatisticsApiResults
        {
            PropertyQuota = ToPropertyQuota(reportResponse.PropertyQuota),
            ActiveUsersLast30Minutes = ParseIntMetric(last30Minutes),
            ActiveUsersPreviousMinute = ParseIntMetric(previousMinute),
            DeviceBreakdown = deviceBreakdown,
        };
    }

    /// <summary>
    /// Checks the Totals block first, matching a row when any of its dimension values equals the
    /// range name. If none matches, it falls back to a data row for that range whose device value
    /// is RESERVED_TOTAL. The rows passed in are the pre-filtered range rows, so both indices are
    /// valid whenever a row exists.
    /// </summary>
    private static string? FindRangeTotal(string rangeName, IEnumerable<Row> totals, IEnumerable<Row> rows, int dateRangeDimensionIndex, int deviceCategoryDimensionIndex)
    {
        var totalRow = totals.FirstOrDefault(row => row.DimensionValues.Any(value => value.Value == rangeName) && row.MetricValues.Count > 0);
        if (totalRow != null)
        {
            return totalRow.MetricValues[0].Value;
        }

        var categoryTotalRow = rows.FirstOrDefault(row => row.DimensionValues[dateRangeDimensionIndex].Value == rangeName && row.DimensionValues[deviceCategoryDimensionIndex].Value == "RESERVED_TOTAL");
        return categoryTotalRow?.MetricValues[0].Value;
    }

    /// <summary>
    /// Uses a single minute range, so no range-name column is added and dimension 0 is minutesAgo.
    /// CreateTrafficByMinute reads the four metrics by position, so their order here is fixed.
    /// </summary>
    private static async Task<GetRealtimeTrafficApiResults> GetRealtimeTrafficAsync(
        GetGoogleAnalyticsPropertyApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken
    )
    {
        var trafficReportRequest = new RunRealtimeReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension
                {
                    Name = "minutesAgo",
                },
            },
            Metrics =
            {
                new Metric
                {
                    Name = "screenPageViews",
                },
                new Metric
                {
                    Name = "eventCount",
                },
                new Metric
                {
                    Name = "keyEvents",
                },
                new Metric
                {
                    Name = "activeUsers",
                },
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            ReturnPropertyQuota = true,
        };
        AddLast30MinutesRange(trafficReportRequest);

        var trafficResponse = await GoogleAnalyticsPropertyThrottle.RunAsync(
            trafficReportRequest.Property,
            token => client.RunRealtimeReportAsync(trafficReportRequest, token),
            cancellationToken
        );

        return new GetRealtimeTrafficApiResults
        {
            PropertyQuota = ToPropertyQuota(trafficResponse.PropertyQuota),
            TrafficByMinute = CreateTrafficByMinute(trafficResponse),
        };
    }

    /// <summary>
    /// Needs at least page views and event count in a row. Key events and active users use
    /// ElementAtOrDefault, so a shorter row gives them 0. Minutes outside 0 to 29 are dropped. Two
    /// rows with the same minute would make ToDictionary throw.
    /// </summary>
    internal static IEnumerable<RealtimeTrafficByMinuteModel> CreateTrafficByMinute(RunRealtimeReportResponse reportResponse)
    {
        var reportedTraffic = reportResponse.Rows
            .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= 2)
            .Select(row => new RealtimeTrafficByMinuteModel
            {
                MinutesAgo = ParseIntMetric(row.DimensionValues[0].Value),
                ScreenPageViews = ParseIntMetric(row.MetricValues[0].Value),
                EventCount = ParseIntMetric(row.MetricValues[1].Value),
                KeyEvents = ParseIntMetric(row.MetricValues.ElementAtOrDefault(2)?.Value),
                ActiveUsers = ParseIntMetric(row.MetricValues.ElementAtOrDefault(3)?.Value),
            })
            .Where(traffic => traffic.MinutesAgo is >= 0 and <= 29)
            .ToDictionary(traffic => traffic.MinutesAgo);

        // Always returns exactly 30 entries ordered from minute 29 down to 0, oldest first.
        // Minutes missing from the response get an all-zero entry: data for minutes 0 and 5 only
        // yields 28 zero entries.
        return Enumerable.Range(0, 30)
            .Reverse()
            .Select(minutesAgo => reportedTraffic.TryGetValue(minutesAgo, out var traffic) ? traffic : new RealtimeTrafficByMinuteModel { MinutesAgo = minutesAgo })
            .ToList();
    }

    /// <summary>
    /// StartMinutesAgo 29 through EndMinutesAgo 0 is inclusive, so the window covers 30 minutes.
    /// This matches the 0 to 29 filter in CreateTrafficByMinute.
    /// </summary>
    private static void AddLast30MinutesRange(RunRealtimeReportRequest request)
    {
        request.MinuteRanges.Add(new MinuteRange
        {
            Name = "last_30_minutes",
            StartMinutesAgo = 29,
            EndMinutesAgo = 0,
        });
    }

    /// <summary>
    /// Uses the invariant culture and integer style, which allows surrounding whitespace and a
    /// leading sign. Null, empty, decimal text such as "12.5" or values beyond int range such as
    /// "3000000000" all give 0 instead of throwing.
    /// </summary>
    private static int ParseIntMetric(string? value)
    {
        return int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : 0;
    }

    /// <summary>
    /// Number style also accepts a decimal point and thousands separators in the invariant culture.
    /// Text that fails to parse gives 0m.
    /// </summary>
    private static decimal ParseDecimalMetric(string? value)
    {
        return decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : 0m;
    }

    /// <summary>
    /// Maps a period dimension value back to the calendar range it stands for. For weekly and
    /// monthly periods the value must be numeric, because int.Parse throws FormatException instead
    /// of falling back to 0 as the metric parsers do.
    /// </summary>
    private static DateRange GetTrendDateRange(string value, GscPeriodType periodType)
    {
        return periodType switch
        {
            GscPeriodType.Weekly => GetWeekRangeFromIsoYearIsoWeek(int.Parse(value, System.Globalization.CultureInfo.InvariantCulture)),
            GscPeriodType.Monthly => GetMonthRangeFromYearMonth(int.Parse(value, System.Globalization.CultureInfo.InvariantCulture)),
            _ => CreateSingleDateRange(GoogleAnalyticsDateTimeHelper.ParseOutputDate(value)),
        };
    }

    /// <summary>
    /// Builds the range from a known start date. A week spans the start plus six days. A month ends
    /// the day before the same day of the next month, so a start on day 1 of a 30-day month ends on
    /// day 30.
    /// </summary>
    private static DateRange GetTrendDateRange(DateTime startDate, GscPeriodType periodType)
    {
        return periodType switch
        {
            GscPeriodType.Weekly => new DateRange(startDate.Date, startDate.Date.AddDays(6)),
            GscPeriodType.Monthly => new DateRange(startDate.Date, startDate.Date.AddMonths(1).AddDays(-1)),
            _ => CreateSingleDateRange(startDate),
        };
    }

    /// <summary>
    /// The start date is the key FillMissingPeriods matches on, so it must equal the FromDate of
    /// the generated empty periods.
    /// </summary>
    private static DateTime GetTrendStartDate(string value, GscPeriodType periodType)
    {
        return GetTrendDateRange(value, periodType).FromDate;
    }

    /// <summary>
    /// Drops any time part, so the range starts and ends on the same calendar day.
    /// </summary>
    private static DateRange CreateSingleDateRange(DateTime date)
    {
        return new DateRange(date.Date, date.Date);
    }
    /// <summary>
    /// Sets no explicit dimension. When several date ranges are requested, the API adds a
    /// range-name column, which is read as DimensionValues[0]. Rows carrying fewer metrics than
    /// were requested are skipped, and CurrencyCode is empty when the response has no metadata.
    /// </summary>
    private static async Task<GetLandingPageOverviewApiResults> GetLandingPageOverviewAsync(
        GetLandingPageOverviewApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken
    )
    {
        var selectedMetrics = CreateTrafficPerformanceMetrics();
        var response = await RunReportAsync(client, new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges =
            {
                request.DateRanges,
            },
            Metrics =
            {
                selectedMetrics,
            },
        }, cancellationToken);

        return new GetLandingPageOverviewApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            CurrencyCode = response.Metadata?.CurrencyCode ?? string.Empty,
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= selectedMetrics.Length)
                .Select(row =>
                {
                    var item = new LandingPageOverviewApiItem
                    {
                        DateRangeName = row.DimensionValues[0].Value,
                    };
                    // The row has already been checked to hold at least as many metric values as
                    // selectedMetrics, which is the set PopulateTrafficOverviewMetrics reads from.
                    PopulateTrafficOverviewMetrics(item, row);
                    return item;
                })
                .ToList(),
        };
    }

    /// <summary>
    /// Groups by the period dimension chosen for the request's period type and orders rows
    /// numerically on it. FillMissingPeriods then builds the full set of periods between the
    /// request's start and end dates. It keeps reported items matched by Date and adds an empty
    /// item, with only its range and start date, for each period that had no row.
    /// </summary>
    private static async Task<GetLandingPageOverviewTrendApiResults> GetLandingPageOverviewTrendAsync(
        GetLandingPageOverviewTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken
    )
    {
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(request.PeriodType);
        var selectedMetrics = CreateTrafficPerformanceMetrics();
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension
                {
                    Name = periodDimension,
                },
            },
            DimensionFilter = CreateDimensionFilter(request.DataStreamId, request.CountryId),
            DateRanges =
            {
                request.DateRange,
            },
            Metrics =
            {
                selectedMetrics,
            },
        };
        reportRequest.OrderBys.Add(CreateNumericDimensionOrderBy(periodDimension, false));

        var response = await RunReportAsync(client, reportRequest, cancellationToken);

        return new GetLandingPageOverviewTrendApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items = GoogleAnalyticsPeriodHelper.FillMissingPeriods(
                request.DateRange.StartDate,
                request.DateRange.EndDate,
                request.PeriodType,
                response.Rows
                    .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count >= selectedMetrics.Length)
                    .Select(row =>
                    {
                        // Date and DateRange are both derived from the same dimension value, so
                        // Date always equals DateRange.FromDate, the key used to match generated
                        // periods.
                        var item = new LandingPageOverviewTrendApiItem
                        {
                            DateRange = GetTrendDateRange(row.DimensionValues[0].Value, request.PeriodType),
                            Date = GetTrendStartDate(row.DimensionValues[0].Value, request.PeriodType),
                        };
                        PopulateTrafficOverviewMetrics(item, row);
                        return item;
                    }),
                item => item.Date,
                period => new LandingPageOverviewTrendApiItem
                {
                    DateRange = period,
                    Date = period.FromDate,
                }
            ),
        };
    }

    /// <summary>
    /// Counts events on the page given by PagePath, sorted by event count and then by event name so
    /// that ties come back in a stable order. Limit caps how many events the API returns.
    /// EventCount falls to 0 above int range, while EventCountValue keeps the full count via
    /// ParseLongMetric.
    /// </summary>
    private static async Task<GetPageTopEventsApiResults> RunPageTopEventsSimpleAsync(GetPageTopEventsApiRequest request, BetaAnalyticsDataClient client, CancellationToken cancellationToken)
    {
        var reportRequest = new RunReportRequest
        {
            Property = ToProperty(request.PropertyId),
            Dimensions =
            {
                new Dimension
                {
                    Name = "eventName",
                },
            },
            Metrics =
            {
                new Metric
                {
                    Name = "eventCount",
                },
            },
            DimensionFilter = CreatePageDimensionFilter(request.DataStreamId, request.CountryId, request.PagePath),
            DateRanges =
            {
                request.DateRange,
            },
            Limit = request.Limit,
        };
        reportRequest.OrderBys.Add(CreateMetricOrderBy("eventCount", true));
        reportRequest.OrderBys.Add(CreateDimensionOrderBy("eventName", false));

        var response = await RunReportAsync(client, reportRequest, cancellationToken);

        return new GetPageTopEventsApiResults
        {
            PropertyQuota = ToPropertyQuota(response.PropertyQuota),
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > 0 && row.MetricValues.Count > 0)
                .Select(row => new PageTopEventApiItem
                {
                    EventName = row.DimensionValues[0].Value,
                    EventCount = ParseIntMetric(row.MetricValues[0].Value),
                    EventCountValue = ParseLongMetric(row.MetricValues[0].Value),
                })
                .ToList(),
        };
    }

    /// <summary>
    /// Breaks sessions down by default channel group, passing the requested channel groups on to
    /// the shared trend runner. The result is built by the parser, and the quota is attached
    /// afterwards because the parser does not set it.
    /// </summary>
    private static async Task<GetTrafficAcquisitionTrendApiResults> GetTrafficAcquisitionTrendAsync(
        GetTrafficAcquisitionTrendApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken
    )
    {
        var response = await RunTrafficTrendReportAsync(
            request.PropertyId,
            request.DataStreamId,
            request.CountryId,
            request.DateRanges,
            request.PeriodType,
            ["sessionDefaultChannelGroup"],
            [new Metric { Name = "sessions" }],
            request.ChannelGroups,
            null,
            client,
            cancellationToken
        );
        var result = TrafficAcquisitionReportParser.ParseTrend(response, request.PeriodType);
        result.PropertyQuota = ToPropertyQuota(response.PropertyQuota);
        return result;
    }

    /// <summary>
    /// Requests six session and user metrics with no breakdown dimension and no channel filter, so
    /// each period gets one overall row. The metric order given here is the order in which the
    /// parser receives the values.
    /// </summary>
    private static async Task<GetTrafficAcquisitionConversionRateApiResults> GetTrafficAcquisitionConversionRateAsync(
        GetTrafficAcquisitionConversionRateApiRequest request,
        BetaAnalyticsDataClient client,
        CancellationToken cancellationToken
    )
    {
        var response = await RunTrafficTrendReportAsync(
            request.PropertyId,
            request.DataStreamId,
            request.CountryId,
            request.DateRanges,
            request.PeriodType,
            Array.Empty<string>(),
            [
                new Metric { Name = "sessions" },
                new Metric { Name = "sessionKeyEventRate" },
                new Metric { Name = "activeUsers" },
                new Metric { Name = "newUsers" },
                new Metric { Name = "keyEvents" },
                new Metric { Name = "purchaseRevenue" },
            ],
            null,
            null,
            client,
            cancellationToken
        );
        var result = TrafficAcquisitionReportParser.ParseConversionRate(response, request.PeriodType);
        result.PropertyQuota = ToPropertyQuota(response.PropertyQuota);
        return result;
    }
}
