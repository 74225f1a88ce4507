/*
 * Maps a period type to its GA4 grouping dimension, parses returned period keys back into date
 * ranges, and cuts a requested span into consecutive day, ISO-week or month ranges. The fill
 * methods key existing items by period start and look up each generated range by its FromDate,
 * adding a created item where none matches.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using System.Globalization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal static class GoogleAnalyticsPeriodHelper
{
    public static string GetPeriodDimension(GscPeriodType periodType)
    {
        return periodType switch
        {
            GscPeriodType.Weekly => "isoYearIsoWeek",
            GscPeriodType.Monthly => "yearMonth",
            _ => "date"
        };
    }

    /// <summary>
    /// Weekly and monthly keys are parsed as integers and resolved by GoogleAnalyticsDataService;
    /// any other type reads one yyyyMMdd day. Malformed keys throw.
    /// </summary>
    public static DateRange ParsePeriodRange(string value, GscPeriodType periodType)
    {
        return periodType switch
        {
            GscPeriodType.Weekly => GoogleAnalyticsDataService.GetWeekRangeFromIsoYearIsoWeek(int.Parse(value, CultureInfo.InvariantCulture)),
            GscPeriodType.Monthly => GoogleAnalyticsDataService.GetMonthRangeFromYearMonth(int.Parse(value, CultureInfo.InvariantCulture)),
            _ => CreateSingleDateRange(GoogleAnalyticsDateTimeHelper.ParseOutputDate(value))
        };
    }

    public static DateTime ParsePeriodStart(string value, GscPeriodType periodType)
    {
        return periodType switch
        {
            GscPeriodType.Weekly => GoogleAnalyticsDataService.GetWeekRangeFromIsoYearIsoWeek(int.Parse(value, CultureInfo.InvariantCulture)).FromDate,
            GscPeriodType.Monthly => GoogleAnalyticsDataService.GetMonthRangeFromYearMonth(int.Parse(value, CultureInfo.InvariantCulture)).FromDate,
            _ => GoogleAnalyticsDateTimeHelper.ParseOutputDate(value)
        };
    }

    public static IReadOnlyList<DateRange> CreatePeriodRanges(string startDate, string endDate, GscPeriodType periodType)
    {
        var start = GoogleAnalyticsDateTimeHelper.ParseInputDate(startDate).Date;
        var end = GoogleAnalyticsDateTimeHelper.ParseInputDate(endDate).Date;

        // A reversed span yields no periods, so the fill methods then return an empty list.
        if (end < start)
        {
            return [];
        }

        // Aligns the first period to its Monday or first of month, so it may start before
        // startDate. DayOfWeek counts Sunday as 0: a Wednesday (3) steps back (3+6)%7 = 2 days, a
        // Sunday steps back 6.
        DateTime currentStart = periodType switch
        {
            GscPeriodType.Weekly => start.AddDays(-(((int)start.DayOfWeek + 6) % 7)),
            GscPeriodType.Monthly => new DateTime(start.Year, start.Month, 1),
            _ => start
        };

        var ranges = new List<DateRange>();

        while (currentStart <= end)
        {
            // Going to the next month's first day and back one gives the month's last day, e.g.
            // day 1 of a 30-day month ends on day 30.
            DateTime currentEnd = periodType switch
            {
                GscPeriodType.Weekly => currentStart.AddDays(6),
                GscPeriodType.Monthly => currentStart.AddMonths(1).AddDays(-1),
                _ => currentStart
            };

            ranges.Add(new DateRange(currentStart, currentEnd));

            currentStart = periodType switch
            {
                GscPeriodType.Weekly => currentStart.AddDays(7),
                GscPeriodType.Monthly => currentStart.AddMonths(1),
                _ => currentStart.AddDays(1)
            };
        }

        return ranges;
    }

    public static IReadOnlyList<TItem> FillMissingPeriods<TItem>(
        string startDate,
        string endDate,
        GscPeriodType periodType,
        IEnumerable<TItem> items,
        Func<TItem, DateTime> getPeriodStart,
        Func<DateRange, TItem> createMissingItem)
    {
        // Throws ArgumentException if two items share a period start; items whose start is not one
        // of the generated FromDates are left out of the result.
        var itemsByPeriod = items.ToDictionary(item => getPeriodStart(item).Date);

        return CreatePeriodRanges(startDate, endDate, periodType)
            .Select(period => itemsByPeriod.TryGetValue(period.FromDate, out var item) ? item : createMissingItem(period))
            .ToList();
    }

    public static IReadOnlyList<TItem> FillMissingEntityPeriods<TEntity, TItem, TKey>(
        string startDate,
        string endDate,
        GscPeriodType periodType,
        IEnumerable<TEntity> entities,
        Func<TEntity, TKey> getEntityKey,
        IEnumerable<TItem> items,
        Func<TItem, TKey> getItemEntityKey,
        Func<TItem, DateTime> getPeriodStart,
        Func<TEntity, DateRange, TItem> createMissingItem)
    {
        // Items are keyed by entity and period start together, so duplicate pairs throw.
        var itemsByEntityPeriod = items.ToDictionary(item => (getItemEntityKey(item), getPeriodStart(item).Date));
        var periods = CreatePeriodRanges(startDate, endDate, periodType);

        // Rows come out grouped by entity in the given order, each with all periods in time order;
        // items for entities not listed are left out.
        return entities
            .SelectMany(entity => periods.Select(period =>
                itemsByEntityPeriod.TryGetValue((getEntityKey(entity), period.FromDate), out var item)
                    ? item
                    : createMissingItem(entity, period)))
            .ToList();
    }

    private static DateRange CreateSingleDateRange(DateTime date)
    {
        return new DateRange(date.Date, date.Date);
    }
}
