/*
 * Shared helpers for synchronizers that split time into Monday-to-Sunday weeks or whole calendar
 * months and turn each span into a new SyncCheckpoint tied to a site mapping. The Full variants
 * count back a fixed number of complete periods that end before the period containing toDate.
 * BuildWeeklySegments instead covers an explicit range and clips its first and last weeks.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.SearchAnalytics;

internal abstract class GoogleDataSynchronizerBase
{
    /// <summary>
    /// Returns an empty list when startDate is after endDate. Example: a span from a Wednesday to
    /// the Tuesday 13 days later yields three ranges: Wednesday to Sunday, a full Monday to Sunday,
    /// then Monday to Tuesday. The first week is clipped at startDate and the last at endDate.
    /// </summary>
    protected static IReadOnlyList<DateRange> BuildWeeklySegments(DateTime startDate, DateTime endDate)
    {
        if (startDate > endDate)
        {
            return Array.Empty<DateRange>();
        }

        var ranges = new List<DateRange>();
        var alignedStart = AlignToWeekStart(startDate);
        
        for (var week = alignedStart; week <= endDate; week = week.AddDays(7))
        {
            var from = week < startDate ? startDate : week;
            var to = week.AddDays(6);
            if (to > endDate)
            {
                to = endDate;
            }

            // Skips a range that would end before it starts, so no inverted DateRange is emitted.
            if (from <= to)
            {
                ranges.Add(new DateRange { FromDate = from, ToDate = to });
            }
        }

        return ranges;
    }

    protected static IReadOnlyList<DateRange> BuildMonthlySegmentsFull(DateTime toDate, int numberOfMonth)
    {
        var ranges = new List<DateRange>();

        // The month holding toDate is never included. With toDate on the 15th and numberOfMonth 2,
        // the result is the two previous months, each from its 1st to its last day;
        // AddMonths(1).AddDays(-1) lands on the 28th, 29th, 30th or 31st as needed. A zero or
        // negative count yields an empty list.
        var toQuery = new DateTime(toDate.Year, toDate.Month, 1);
        var fromQuery = toQuery.AddMonths(-numberOfMonth);

        for (var i = fromQuery; i < toQuery; i = i.AddMonths(1))
        {
            ranges.Add(new DateRange
            {
                FromDate = i,
                ToDate = i.AddMonths(1).AddDays(-1)
            });
        }

        return ranges;
    }

    protected static IReadOnlyList<DateRange> BuildWeeklySegmentsFull(DateTime toDate, int numberOfWeeks)
    {
        var ranges = new List<DateRange>();

        // Uses the same Monday-based shift as AlignToWeekStart, and the loop treats that Monday as
        // an exclusive end. With toDate a Thursday and numberOfWeeks 2, the result is the two full
        // weeks before that Thursday's Monday.
        var dayOfWeek = ((int)toDate.DayOfWeek + 6) % 7;
        var toInclusive = toDate.Date.AddDays(-dayOfWeek);
        var fromQuery = toInclusive.AddDays(-7 * numberOfWeeks);

        for (var i = fromQuery; i < toInclusive; i = i.AddDays(7))
        {
            ranges.Add(new DateRange
            {
                FromDate = i,
                ToDate = i.AddDays(6)
            });
        }

        return ranges;
    }

    protected static DateTime AlignToWeekStart(DateTime date)
    {
        // Shifts DayOfWeek so that Monday is 0 and Sunday is 6. A Wednesday (3) becomes 2 and
        // moves back two days; a Sunday (0) becomes 6 and moves back six. The time of day is
        // dropped.
        var dayOfWeek = ((int)date.DayOfWeek + 6) % 7;
        return date.AddDays(-dayOfWeek).Date;
    }

    protected static SyncCheckpoint MapSyncCheckpoint(
        SiteMapping siteMapping,
        DateRange x,
        GscPeriodType periodType,
        ServiceType serviceType)
    {
        // Each call makes a fresh Guid, so mapping the same range twice yields two distinct
        // checkpoints. The period and service types are stored as their integer values.
        return new SyncCheckpoint
        {
            Id = Guid.NewGuid(),
            StartDate = x.FromDate,
            EndDate = x.ToDate,
            PeriodType = (int)periodType,
            ServiceType = (int)serviceType,
            SiteMappingId = siteMapping.Id
        };
    }
}
