/*
 * Turns Google Analytics Data API report responses into traffic acquisition result items. Every
 * parser first maps header names to column positions, then reads row cells by name, so the column
 * order of the report does not matter. The trend parsers build a lookup keyed by channel or
 * source/medium plus period start date. They then walk every period of the requested range and
 * emit one value per requested channel or source/medium, so periods or entries with no report row
 * get the default value. The performance parsers emit one item per row and copy the named metrics
 * through PopulateMetrics. The nested types carry traffic source selections and campaign cost data
 * together with the property quota.
 */
using System.Globalization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google;
using Google.Analytics.Data.V1Beta;
using DateRange = Google.Analytics.Data.V1Beta.DateRange;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal partial class GoogleAnalyticsDataService : GoogleServiceBase, IGoogleAnalyticsDataService
{
    private static IEnumerable<TrafficAcquisitionChannelTrendApiItem> ParseChannelTrendItems(
        RunReportResponse response,
        GscPeriodType periodType,
        DateRange dateRange,
        IReadOnlyList<string> channelGroups)
    {
        // Skips any row whose dimension list is too short or that has no metric. It skips every
        // row if the response lacks the channel or period header.
        var dimensions = CreateDimensionIndexes(response);
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);
        // A row keyed as ("Email", its period start) maps to its first metric cell. Two rows with
        // the same channel and period start would make ToDictionary throw.
        var valuesByChannelAndPeriod = response.Rows
            .Where(row =>
                dimensions.ContainsKey("sessionDefaultChannelGroup") &&
                dimensions.ContainsKey(periodDimension) &&
                row.DimensionValues.Count > dimensions["sessionDefaultChannelGroup"] &&
                row.DimensionValues.Count > dimensions[periodDimension] &&
                row.MetricValues.Count > 0)
            .ToDictionary(
                row => (Channel: row.DimensionValues[dimensions["sessionDefaultChannelGroup"]].Value,
                    StartDate: ParsePeriodStart(row.DimensionValues[dimensions[periodDimension]].Value, periodType)),
                row => ParseDecimalMetric(row.MetricValues[0].Value));

        // Periods come from the requested range, not from the rows, so days, weeks or months
        // without data still appear. A lookup hits only when ParsePeriodStart returns exactly the
        // period's FromDate.
        return GoogleAnalyticsPeriodHelper.CreatePeriodRanges(dateRange.StartDate, dateRange.EndDate, periodType)
            .Select(period => new TrafficAcquisitionChannelTrendApiItem
            {
                DateRange = period,
                Date = period.FromDate,
                Channels = channelGroups.Select(channelGroup => new TrafficAcquisitionChannelTrendMetricsApiItem
                {
                    ChannelGroup = channelGroup,
                    Value = valuesByChannelAndPeriod.GetValueOrDefault((channelGroup, period.FromDate))
                }).ToList()
            })
            .ToList();
    }

    private static IEnumerable<TrafficAcquisitionSourceMediumPerformanceApiItem> ParseSourceMediumPerformanceItems(
        RunReportResponse response)
    {
        // Yields one item per row with no grouping. A row without a source or medium cell is
        // dropped.
        var dimensions = CreateDimensionIndexes(response);

        return response.Rows
            .Where(row =>
                dimensions.ContainsKey("sessionSource") &&
                dimensions.ContainsKey("sessionMedium") &&
                row.DimensionValues.Count > dimensions["sessionSource"] &&
                row.DimensionValues.Count > dimensions["sessionMedium"])
            .Select(row =>
            {
                var item = new TrafficAcquisitionSourceMediumPerformanceApiItem
                {
                    Source = row.DimensionValues[dimensions["sessionSource"]].Value,
                    Medium = row.DimensionValues[dimensions["sessionMedium"]].Value
                };
                // The metric headers are passed so that each metric is located by its name rather
                // than by a fixed position.
                PopulateMetrics(item, row, response.MetricHeaders);
                return item;
            })
            .ToList();
    }

    private static IEnumerable<TrafficAcquisitionSourceMediumTrendApiItem> ParseSourceMediumTrendItems(
        RunReportResponse response,
        GscPeriodType periodType,
        DateRange dateRange,
        IReadOnlyList<TrafficAcquisitionSourceMediumApiItem> sourceMediums)
    {
        var dimensions = CreateDimensionIndexes(response);
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);
        // These header lookups have no ContainsKey guard, so a response lacking sessionSource,
        // sessionMedium or the period header throws KeyNotFoundException instead of yielding no
        // rows.
        var valuesBySourceMediumAndPeriod = response.Rows
            .Where(row =>
                row.DimensionValues.Count > dimensions["sessionSource"] &&
                row.DimensionValues.Count > dimensions["sessionMedium"] &&
                row.DimensionValues.Count > dimensions[periodDimension] &&
                row.MetricValues.Count > 0)
            .ToDictionary(
                row => (
                    Source: row.DimensionValues[dimensions["sessionSource"]].Value,
                    Medium: row.DimensionValues[dimensions["sessionMedium"]].Value,
                    StartDate: ParsePeriodStart(row.DimensionValues[dimensions[periodDimension]].Value, periodType)),
                row => ParseDecimalMetric(row.MetricValues[0].Value));

        // The tuple key compares source and medium with exact, case-sensitive string equality. A
        // pair whose casing differs from the report therefore falls back to the default value.
        return GoogleAnalyticsPeriodHelper.CreatePeriodRanges(dateRange.StartDate, dateRange.EndDate, periodType)
            .Select(period => new TrafficAcquisitionSourceMediumTrendApiItem
            {
                DateRange = period,
                Date = period.FromDate,
                SourceMediums = sourceMediums.Select(sourceMedium =>
                    new TrafficAcquisitionSourceMediumTrendMetricsApiItem
                    {
                        Source = sourceMedium.Source,
                        Medium = sourceMedium.Medium,
                        Value = valuesBySourceMediumAndPeriod.GetValueOrDefault((sourceMedium.Source,
                            sourceMedium.Medium, period.FromDate))
                    }).ToList()
            })
            .ToList();
    }

    private static TrafficAcquisitionPerformanceMetricsApiItem ParseMetrics(Row row, IEnumerable<MetricHeader> headers)
    {
        // A null row yields an item whose metric properties keep their initial values.
        var item = new TrafficAcquisitionPerformanceMetricsApiItem();
        if (row is not null)
            PopulateMetrics(item, row, headers);
        return item;
    }

    private static void PopulateMetrics(TrafficOverviewMetricsApiModel item, Row row,
        IEnumerable<MetricHeader> headers)
    {
        // A fresh name-to-index map is built on every call. Duplicate metric header names would
        // make ToDictionary throw.
        var metricIndexes = headers
            .Select((header, index) => new { header.Name, Index = index })
            .ToDictionary(value => value.Name, value => value.Index, StringComparer.Ordinal);
        // Counts are parsed as integers, while rates, durations, revenue and value metrics are
        // parsed as decimals. A metric absent from the headers or from the row passes null to the
        // parser.
        item.Sessions = ParseIntMetric(GetMetricValue(row, metricIndexes, "sessions"));
        item.TotalUsers = ParseIntMetric(GetMetricValue(row, metricIndexes, "totalUsers"));
        item.ActiveUsers = ParseIntMetric(GetMetricValue(row, metricIndexes, "activeUsers"));
        item.EngagedSessions = ParseIntMetric(GetMetricValue(row, metricIndexes, "engagedSessions"));
        item.SessionKeyEventRate = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "sessionKeyEventRate"));
        item.AverageSessionDuration = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "averageSessionDuration"));
        item.AverageEngagementTimePerSession =
            ParseDecimalMetric(GetMetricValue(row, metricIndexes, "averageEngagementTimePerSession"));
        item.BounceRate = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "bounceRate"));
        item.NewUsers = ParseIntMetric(GetMetricValue(row, metricIndexes, "newUsers"));
        item.KeyEvents = ParseIntMetric(GetMetricValue(row, metricIndexes, "keyEvents"));
        item.PurchaseRevenue = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "purchaseRevenue"));
        item.TotalRevenue = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "totalRevenue"));
        item.EngagementRate = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "engagementRate"));
        item.EventCount = ParseIntMetric(GetMetricValue(row, metricIndexes, "eventCount"));
        item.EventCountPerUser = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "eventCountPerUser"));
        item.UserKeyEventRate = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "userKeyEventRate"));
        item.EventValue = ParseDecimalMetric(GetMetricValue(row, metricIndexes, "eventValue"));
    }

    private static Dictionary<string, int> CreateDimensionIndexes(RunReportResponse response)
    {
        // With headers [sessionSource, sessionMedium] this yields {sessionSource: 0,
        // sessionMedium: 1}. The keys match ordinally, so the comparison is case-sensitive.
        return response.DimensionHeaders
            .Select((header, index) => new { header.Name, Index = index })
            .ToDictionary(value => value.Name, value => value.Index, StringComparer.Ordinal);
    }

    private static string? GetMetricValue(Row row, IReadOnlyDictionary<string, int> metricIndexes, string metricName)
    {
        // Returns null when the metric has no header or when the row is shorter than that header's
        // position. For example, index 3 in a row of three values gives null.
        return metricIndexes.TryGetValue(metricName, out var index) && row.MetricValues.Count > index
            ? row.MetricValues[index].Value
            : null;
    }

    private static DateTime ParsePeriodStart(string value, GscPeriodType periodType)
    {
        // Weekly and monthly values are parsed as invariant-culture integers and turned into the
        // start of their range, and a non-numeric value throws FormatException. Any other period
        // type is parsed as a date.
        return periodType switch
        {
            GscPeriodType.Weekly => GetWeekRangeFromIsoYearIsoWeek(int.Parse(value, CultureInfo.InvariantCulture))
                .FromDate,
            GscPeriodType.Monthly =>
                GetMonthRangeFromYearMonth(int.Parse(value, CultureInfo.InvariantCulture)).FromDate,
            _ => GoogleAnalyticsDateTimeHelper.ParseOutputDate(value)
        };
    }

    /// <summary>
    /// Carries a source name with a decimal value and a session count. Source starts as an empty
    /// string, not null.
    /// </summary>
    private sealed class AiTrafficSourceMetricItem
    {
        public string Source { get; set; } = string.Empty;
        public decimal Value { get; set; }
        public int Sessions { get; set; }
    }

    /// <summary>
    /// Pairs the chosen source names with the property quota. The quota is null when none is
    /// available.
    /// </summary>
    private sealed class AiTrafficSourceSelection(
        IReadOnlyList<string> sources,
        GoogleAnalyticsPropertyQuotaModel? propertyQuota)
    {
        public IReadOnlyList<string> Sources { get; } = sources;
        public GoogleAnalyticsPropertyQuotaModel? PropertyQuota { get; } = propertyQuota;
    }

    /// <summary>
    /// As a record it compares by its key event and purchase revenue values.
    /// </summary>
    private sealed record CampaignPerformanceWorldwideMetrics(
        decimal KeyEvents,
        decimal PurchaseRevenue);

    /// <summary>
    /// Combines ad spend with the worldwide key event and revenue figures for one entry.
    /// </summary>
    private sealed record CampaignPerformanceCostItem(
        decimal AdSpend,
        CampaignPerformanceWorldwideMetrics WorldwideMetrics);

    /// <summary>
    /// Maps an entry key to its cost item and carries the property quota, which may be null.
    /// </summary>
    private sealed record CampaignPerformanceCostReport(
        IReadOnlyDictionary<string, CampaignPerformanceCostItem> Items,
        GoogleAnalyticsPropertyQuotaModel? PropertyQuota)
    {
        /// <summary>
        /// A single shared instance with no items and no quota. Its empty dictionary compares keys
        /// ordinally.
        /// </summary>
        public static CampaignPerformanceCostReport Empty { get; } =
            new(new Dictionary<string, CampaignPerformanceCostItem>(StringComparer.Ordinal), null);
    }

    /// <summary>
    /// Same shape as AiTrafficSourceSelection: the chosen source names plus an optional property
    /// quota.
    /// </summary>
    private sealed class SocialTrafficSourceSelection(
        IReadOnlyList<string> sources,
        GoogleAnalyticsPropertyQuotaModel? propertyQuota)
    {
        public IReadOnlyList<string> Sources { get; } = sources;
        public GoogleAnalyticsPropertyQuotaModel? PropertyQuota { get; } = propertyQuota;
    }
}
