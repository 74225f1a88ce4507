/*
 * Turns stored search statistics into per-period summary rows and works out the reporting periods.
 * CalculateCtr is the shared click-through formula. The first SummaryGraphRanges overload sums
 * daily data points inside each range. The second matches pre-aggregated periodic rows to a range
 * by exact start and end date. GetDateRangesFromPeriodLength builds current and previous periods
 * ending at the last complete day, week or month.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.Helpers;

internal static class GscHelpers
{

    /// <summary>
    /// Returns the rate as a percentage, or null when either input is missing. Zero impressions
    /// give 0 instead of a division error. Example: 5 clicks over 200 impressions gives 5 / 200 *
    /// 100 = 2.5.
    /// </summary>
    public static decimal? CalculateCtr(decimal? clicks, decimal? impressions)
    {
        const decimal multiplyByDecimal = 100;
        return !clicks.HasValue || !impressions.HasValue
            ? null
            : impressions is > 0 ? (clicks / impressions) * multiplyByDecimal : 0;

    }

    /// <summary>
    /// Emits one row per range in list order, even an empty one, with counts 0 and Position null.
    /// Date bounds are inclusive. Keyword counts are matched by the range's index in the list, so
    /// keywordCountResults must follow the same ordering as ranges.
    /// </summary>
    public static List<SummaryGraphRange> SummaryGraphRanges(
        List<DateRange> ranges,
        IEnumerable<StatisticProjected> dataPoints,
        IEnumerable<GaPageViews> pageViews,
        IEnumerable<KeywordCountProjected> keywordCountResults)
    {
        var aggregated = new List<SummaryGraphRange>();
        for (int i = 0; i < ranges.Count; i++)
        {
            var range = ranges[i];
            var dataPointsInRange = dataPoints.Where(x => x.Date >= range.FromDate && x.Date <= range.ToDate).ToList();
            var totalClicks = dataPointsInRange.Sum(x => x.Clicks);
            var totalImpressions = dataPointsInRange.Sum(x => x.Impressions);
            // Position is not summed; it comes from the latest day in the range.
            var position = dataPointsInRange.Where(x => x.Date >= range.FromDate && x.Date <= range.ToDate).OrderByDescending(x => x.Date).FirstOrDefault()?.Position;
            // A null pageViews source leaves Views null on every row rather than 0.
            var pageViewsInRange = pageViews?.Where(x => x.Date >= range.FromDate && x.Date <= range.ToDate).ToList();

            aggregated.Add(new SummaryGraphRange
            {
                From = range.FromDate,
                To = range.ToDate,
                Clicks = dataPointsInRange.Sum(x => x.Clicks),
                Impressions = dataPointsInRange.Sum(x => x.Impressions),
                Keywords = keywordCountResults.FirstOrDefault(x => x.RangeIndex == i)?.Keywords ?? 0,
                Ctr = CalculateCtr(totalClicks, totalImpressions)!.Value,
                Position = position,
                Views = pageViewsInRange?.Sum(x => x.Views)
            });
        }

        return aggregated;
    }

    /// <summary>
    /// A range is emitted only when a periodic row has exactly the same start and end dates, so the
    /// result may be shorter than ranges.
    /// </summary>
    public static IEnumerable<SummaryGraphRange> SummaryGraphRanges(
        IEnumerable<DateRange> ranges,
        IEnumerable<PeriodicStatisticProjected> dataPoints,
        IEnumerable<GaPageViewsPeriodic> pageViews,
        IEnumerable<PeriodicKeywordCountProjected> keywordCountResults)
    {
        // Each source is materialised once, reusing it if already a list, because every range
        // scans it again.
        var dataPointsList = dataPoints as IList<PeriodicStatisticProjected> ?? dataPoints.ToList();
        var keywordCountList = keywordCountResults as IList<PeriodicKeywordCountProjected> ?? keywordCountResults.ToList();
        var pageViewsList = pageViews as IList<GaPageViewsPeriodic> ?? pageViews?.ToList();

        var aggregated = new List<SummaryGraphRange>();
        foreach (var range in ranges)
        {
            var dataPoint = dataPointsList.FirstOrDefault(x => x.StartDate == range.FromDate && x.EndDate == range.ToDate);
            var pageView = pageViewsList?.FirstOrDefault(x => x.StartDate == range.FromDate && x.EndDate == range.ToDate);

            if (dataPoint is not null)
            {
                aggregated.Add(new SummaryGraphRange
                {
                    From = range.FromDate,
                    To = range.ToDate,
                    Clicks = dataPoint.Clicks,
                    Impressions = dataPoint.Impressions,
                    Keywords = keywordCountList.FirstOrDefault(x => x.StartDate == range.FromDate && x.EndDate == range.ToDate)?.Keywords ?? 0,
                    Ctr = CalculateCtr(dataPoint.Clicks, dataPoint.Impressions)!.Value,
                    Position = dataPoint.Position,
                    Views = pageView?.Views,
                });
            }
        }
        return aggregated;
    }

    /// <summary>
    /// Null or whitespace input is returned unchanged. Otherwise each dot-separated segment goes
    /// through ToCamelCase, and the segments are joined with no separator.
    /// </summary>
    public static string ProcessSortBy(this string sortBy)
    {
        if (string.IsNullOrWhiteSpace(sortBy))
        {
            return sortBy;
        }

        var segments = sortBy?.Split(".") ?? [];
        return string.Join(string.Empty, segments.Select(x => x.ToCamelCase()));
    }

    /// <summary>
    /// The current period ends on the last complete unit before today in UTC. The previous period
    /// ends the day before the current one starts, so the two never overlap. The tuple holds the
    /// previous period first.
    /// </summary>
    public static (DateRange previousPeriod, DateRange currentPeriod) GetDateRangesFromPeriodLength(this PeriodLength period)
    {
        var endDate = DateTime.UtcNow.Date;

        var periodType = period.GetPeriodType();

        if (periodType == GscPeriodType.Daily)
        {
            endDate = endDate.AddDays(-1);
        }

        if (periodType == GscPeriodType.Weekly)
        {
            // Example: on a Wednesday (3) the end moves back 3 days to Sunday. On a Sunday the 0
            // becomes 7, so the unfinished current week is excluded.
            var dayOfWeek = (int)endDate.DayOfWeek;
            if (dayOfWeek == 0) dayOfWeek = 7; // Ensure Sunday is 7
            endDate = endDate.AddDays(-dayOfWeek); // Last Sunday
        }
        else if (periodType == GscPeriodType.Monthly)
        {
            var firstOfCurrentMonth = new DateTime(endDate.Year, endDate.Month, 1);
            endDate = firstOfCurrentMonth.AddDays(-1); // Last day of previous month
        }

        var startDateAligned = DateTimeHelper.GetFromDateWithPeriodLength(endDate.Date, period);

        var secondEnd = startDateAligned.Date.AddDays(-1);
        var secondStart = DateTimeHelper.GetFromDateWithPeriodLength(secondEnd.Date, period);

        var secondRange = new DateRange
        {
            FromDate = secondStart,
            ToDate = secondEnd
        };

        var firstRange = new DateRange
        {
            FromDate = startDateAligned,
            ToDate = endDate
        };
        return (secondRange, firstRange);
    }
}
