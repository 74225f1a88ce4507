/*
 * Turns a Google Analytics Data API report response into lists of trend rows or conversion-rate
 * rows. Each parse method maps header names to their column positions and checks that every column
 * it needs is present. It then builds one item per row that has enough values, and hands the
 * period text to GoogleAnalyticsPeriodHelper with the same period type that chose the period
 * dimension. A missing column gives an empty result, short rows are dropped, and numbers that
 * cannot be parsed become zero.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal static class TrafficAcquisitionReportParser
{
    public static GetTrafficAcquisitionTrendApiResults ParseTrend(RunReportResponse response, GscPeriodType periodType)
    {
        // Header names map to column positions with ordinal comparison, so case must match
        // exactly; a repeated header name makes ToDictionary throw.
        var dimensionIndexes = response.DimensionHeaders
            .Select((header, index) => new { Name = header.Name, Index = index })
            .ToDictionary(item => item.Name, item => item.Index, StringComparer.Ordinal);

        var metricIndexes = response.MetricHeaders
            .Select((header, index) => new { Name = header.Name, Index = index })
            .ToDictionary(item => item.Name, item => item.Index, StringComparer.Ordinal);

        // The period dimension name depends on periodType, and the same periodType must later be
        // used to parse that column's text or the range and start would be read in the wrong
        // format.
        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);

        if (!dimensionIndexes.TryGetValue("sessionDefaultChannelGroup", out var channelGroupIndex) ||
            !dimensionIndexes.TryGetValue(periodDimension, out var periodIndex) ||
            !dimensionIndexes.TryGetValue("dateRange", out var dateRangeIndex) ||
            !metricIndexes.TryGetValue("sessions", out var sessionsIndex))
        {
            // If any required column is missing, a default-constructed result is returned instead
            // of an exception.
            return new GetTrafficAcquisitionTrendApiResults();
        }

        // Highest dimension position any row must reach; with channel at 0, period at 1 and
        // dateRange at 2, a row needs at least 3 dimension values.
        var lastDimensionIndex = Math.Max(channelGroupIndex, Math.Max(periodIndex, dateRangeIndex));

        // Rows too short to hold every needed index are filtered out before indexing, so they are
        // skipped rather than throwing ArgumentOutOfRange.
        return new GetTrafficAcquisitionTrendApiResults
        {
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > lastDimensionIndex && row.MetricValues.Count > sessionsIndex)
                .Select(row => new TrafficAcquisitionTrendApiItem
                {
                    DateRangeName = row.DimensionValues[dateRangeIndex].Value,
                    ChannelGroup = row.DimensionValues[channelGroupIndex].Value,
                    DateRange = GoogleAnalyticsPeriodHelper.ParsePeriodRange(row.DimensionValues[periodIndex].Value, periodType),
                    Date = GoogleAnalyticsPeriodHelper.ParsePeriodStart(row.DimensionValues[periodIndex].Value, periodType),
                    Sessions = ParseInt(row.MetricValues[sessionsIndex].Value)
                })
                .ToList()
        };
    }

    public static GetTrafficAcquisitionConversionRateApiResults ParseConversionRate(RunReportResponse response, GscPeriodType periodType)
    {
        var dimensionIndexes = response.DimensionHeaders
            .Select((header, index) => new { Name = header.Name, Index = index })
            .ToDictionary(item => item.Name, item => item.Index, StringComparer.Ordinal);

        var metricIndexes = response.MetricHeaders
            .Select((header, index) => new { Name = header.Name, Index = index })
            .ToDictionary(item => item.Name, item => item.Index, StringComparer.Ordinal);

        var periodDimension = GoogleAnalyticsPeriodHelper.GetPeriodDimension(periodType);

        // All two dimensions and six metrics are required; if even one is missing, no rows are
        // parsed at all.
        if (!dimensionIndexes.TryGetValue(periodDimension, out var periodIndex) ||
            !dimensionIndexes.TryGetValue("dateRange", out var dateRangeIndex) ||
            !metricIndexes.TryGetValue("sessions", out var sessionsIndex) ||
            !metricIndexes.TryGetValue("sessionKeyEventRate", out var rateIndex) ||
            !metricIndexes.TryGetValue("activeUsers", out var activeUsersIndex) ||
            !metricIndexes.TryGetValue("newUsers", out var newUsersIndex) ||
            !metricIndexes.TryGetValue("keyEvents", out var keyEventsIndex) ||
            !metricIndexes.TryGetValue("purchaseRevenue", out var purchaseRevenueIndex))
        {
            return new GetTrafficAcquisitionConversionRateApiResults();
        }

        var lastDimensionIndex = Math.Max(periodIndex, dateRangeIndex);
        // Largest metric position; with the six metrics at positions 0 to 5, a row needs at least
        // 6 metric values to pass the filter below.
        var lastMetricIndex = new[] { sessionsIndex, rateIndex, activeUsersIndex, newUsersIndex, keyEventsIndex, purchaseRevenueIndex }.Max();

        return new GetTrafficAcquisitionConversionRateApiResults
        {
            Items = response.Rows
                .Where(row => row.DimensionValues.Count > lastDimensionIndex && row.MetricValues.Count > lastMetricIndex)
                .Select(row => new TrafficAcquisitionConversionRateApiItem
                {
                    DateRangeName = row.DimensionValues[dateRangeIndex].Value,
                    DateRange = GoogleAnalyticsPeriodHelper.ParsePeriodRange(row.DimensionValues[periodIndex].Value, periodType),
                    Date = GoogleAnalyticsPeriodHelper.ParsePeriodStart(row.DimensionValues[periodIndex].Value, periodType),
                    Sessions = ParseInt(row.MetricValues[sessionsIndex].Value),
                    SessionKeyEventRate = ParseDecimal(row.MetricValues[rateIndex].Value),
                    ActiveUsers = ParseInt(row.MetricValues[activeUsersIndex].Value),
                    NewUsers = ParseInt(row.MetricValues[newUsersIndex].Value),
                    KeyEvents = ParseInt(row.MetricValues[keyEventsIndex].Value),
                    PurchaseRevenue = ParseDecimal(row.MetricValues[purchaseRevenueIndex].Value)
                })
                .ToList()
        };
    }

    /// <summary>
    /// Invariant-culture integer parse that allows surrounding whitespace and a leading sign but no
    /// separators; "12.5", "1,000", null and values past int range all give 0.
    /// </summary>
    private static int ParseInt(string value)
    {
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ?
               parsed :
               0;
    }

    /// <summary>
    /// NumberStyles.Number with invariant culture accepts a decimal point and comma group
    /// separators, so "1,234.50" gives 1234.50; exponent forms such as "1E-3" are rejected and give
    /// zero.
    /// </summary>
    private static decimal ParseDecimal(string value)
    {
        return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed) ?
               parsed :
               decimal.Zero;
    }
}
