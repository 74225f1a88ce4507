/*
 * Date arithmetic for report periods. It finds where an inclusive period starts, splits a period
 * into chart buckets, lists days or week and month windows absent from stored data, and builds a
 * Google Analytics Data API date range. GetGraphRangesFromPeriodLength takes its start from
 * GetFromDateWithPeriodLength and hands both ends to GenerateRanges, which buckets by fixed day
 * counts or by calendar month. All calculations drop the time of day and work on calendar dates.
 */
namespace Dorvatix.CMS.AiAssistant.Helpers
{
    using AiAssistant.Data.Types;
    using AiTools.Features.Google.GoogleAnalytics;
    using AiTools.Features.Google.Statistic;
    using AiTools.Features.Shared;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal static class DateTimeHelper
    {
        /// <summary>
        /// Returns the date starting from the specified `PeriodLength`.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static DateTime GetFromDateWithPeriodLength(this DateTime date, PeriodLength periodLength)
        {
            // Each length counts the end date itself, so N days start N-1 days back; for
            // Period7Days ending on the 20th, the period starts on the 14th.
            switch (periodLength)
            {
                case PeriodLength.Period7Days:
                    return date.Date.AddDays(-6);
                case PeriodLength.Period14Days:
                    return date.Date.AddDays(-13);
                case PeriodLength.Period28Days:
                    return date.Date.AddDays(-27);
                case PeriodLength.Period6Weeks:
                    return date.Date.AddDays(-41);
                case PeriodLength.Period12Weeks:
                    return date.Date.AddDays(-83);
                case PeriodLength.Period6Months:
                    // Six months means the whole current month plus the five before it, so a date
                    // in month 7 gives the 1st of month 2. AddMonths supplies only the year and
                    // month.
                    return new DateTime(date.AddMonths(-5).Year, date.AddMonths(-5).Month, 1);
                default:
                    throw new ArgumentOutOfRangeException(nameof(periodLength), periodLength, null);
            }
        }

        /// <summary>
        /// Returns a list of `DateRange` for the specified `PeriodLength`, ending on the `date` specified.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public static List<DateRange> GetGraphRangesFromPeriodLength(this DateTime toDate, PeriodLength periodLength)
        {
            DateTime fromDate = toDate.GetFromDateWithPeriodLength(periodLength);

            // Where the bucket size does not divide the period, the last bucket is shorter. 14
            // days in 3-day buckets give 3, 3, 3, 3 and 2 days, and 28 days in 6-day buckets give
            // four of 6 and one of 4. The 6-week and 12-week periods give 6 and 12 whole weeks.
            switch (periodLength)
            {
                case PeriodLength.Period7Days:
                    return GenerateRanges(fromDate.Date, toDate.Date, 1);
                case PeriodLength.Period14Days:
                    return GenerateRanges(fromDate.Date, toDate.Date, 3);
                case PeriodLength.Period28Days:
                    return GenerateRanges(fromDate.Date, toDate.Date, 6);
                case PeriodLength.Period6Weeks:
                case PeriodLength.Period12Weeks:
                    return GenerateRanges(fromDate.Date, toDate.Date, 7);
                case PeriodLength.Period6Months:
                    return GenerateRangesByMonth(fromDate.Date, toDate.Date);
                default:
                    throw new ArgumentOutOfRangeException(nameof(periodLength), periodLength, null);
            }
        }

        public static List<DateTime> GetMissingDays(IEnumerable<DateTime> existingDates, DateTime startDate,
            DateTime endDate)
        {
            // Only the date part of existing values counts, and duplicates collapse.
            var existingDatesSet = new HashSet<DateTime>(existingDates.Select(d => d.Date));

            var missingDates = new List<DateTime>();

            // Both ends are inclusive, and a start after the end returns an empty list.
            for (var date = startDate.Date; date <= endDate.Date; date = date.AddDays(1))
            {
                if (!existingDatesSet.Contains(date))
                {
                    missingDates.Add(date);
                }
            }

            return missingDates;
        }

        private static List<DateRange> GenerateRanges(DateTime fromDate, DateTime toDate, int? daysPerRange)
        {
            var ranges = new List<DateRange>();
            var current = fromDate.Date;

            while (current <= toDate)
            {
                // A null size means calendar months: from the 1st, AddMonths(1).AddDays(-1) lands
                // on that month's last day.
                var rangeEnd = daysPerRange is null
                                   ? current.AddMonths(1).AddDays(-1)
                                   : current.AddDays(daysPerRange.Value - 1);

                // The final bucket is cut to toDate and the loop ends, so buckets never run past
                // the requested end.
                if (rangeEnd >= toDate)
                {
                    ranges.Add(new DateRange
                               {
                                   FromDate = current,
                                   ToDate = toDate.Date
                               });
                    break;
                }

                ranges.Add(new DateRange
                           {
                               FromDate = current,
                               ToDate = rangeEnd
                           });
                current = rangeEnd.AddDays(1);
            }

            return ranges;
        }

        private static List<DateRange> GenerateRangesByMonth(DateTime fromDate, DateTime toDate)
            => GenerateRanges(fromDate, toDate, null);

        public static List<DateRange> GetMissingDateRanges(IEnumerable<DateRange> existingRanges,
            DateTime startDate, DateTime endDate, GscPeriodType periodType)
        {
            var missingRanges = new List<DateRange>();
            // A stored range counts as present only when both of its dates match exactly.
            var existingSet = new HashSet<(DateTime, DateTime)>(
                existingRanges.Select(r => (r.FromDate.Date, r.ToDate.Date))
            );

            var current = startDate.Date;
            // Weekly windows step from startDate itself, not aligned to a weekday, monthly windows
            // after the first start on a month's 1st, and
            // the last window is not trimmed to endDate. Any type other than Weekly or Monthly
            // throws once the loop is entered. A start after the end returns an empty list without
            // checking the type.
            while (current <= endDate.Date)
            {
                DateTime end;

                if (periodType == GscPeriodType.Weekly)
                {
                    end = current.AddDays(6); // inclusive range of 7 days
                }
                else if (periodType == GscPeriodType.Monthly)
                {
                    // From the 1st this is a whole calendar month. From a later day it covers only
                    // the rest of that month, and the next window starts on the 1st of the
                    // following month.
                    end = new DateTime(current.Year, current.Month, DateTime.DaysInMonth(current.Year, current.Month));
                }
                else
                {
                    throw new ArgumentException("Only Weekly and Monthly are supported in this method.");
                }

                var key = (current, end);
                if (!existingSet.Contains(key))
                {
                    missingRanges.Add(new DateRange
                                      {
                                          FromDate = current,
                                          ToDate = end
                                      });
                }

                // Advance by period
                if (periodType == GscPeriodType.Weekly)
                    current = current.AddDays(7);
                else if (periodType == GscPeriodType.Monthly)
                    current = end.AddDays(1);
            }

            return missingRanges;
        }

        public static global::Google.Analytics.Data.V1Beta.DateRange CreateDateRange(this DateTime start, DateTime end)
            => new()
               {
                   StartDate = GoogleAnalyticsDateTimeHelper.FormatGoogleInputDate(start),
                   EndDate = GoogleAnalyticsDateTimeHelper.FormatGoogleInputDate(end)
               };
    }
}
