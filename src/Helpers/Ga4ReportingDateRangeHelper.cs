/*
 * Resolves the Google Analytics property's reporting time zone. In that zone, it computes the most
 * recent complete period and the equally long period just before it.
 */
namespace Dorvatix.CMS.AiAssistant.Helpers;

using System;
using AiTools.Features.Google.Statistic;
using AiTools.Features.Shared;

internal static class Ga4ReportingDateRangeHelper
{
    public static TimeZoneInfo ResolveReportingTimeZone(string? timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            throw new InvalidOperationException("Unable to resolve the GA4 property's reporting time zone. Verify the property's mapped Google credentials and permissions.");
        }

        try
        {
            // TZConvert accepts both IANA and Windows zone IDs. Lookup failures are rethrown as
            // InvalidOperationException, with the original as the inner exception.
            return TimeZoneConverter.TZConvert.GetTimeZoneInfo(timeZoneId);
        }
        catch (TimeZoneNotFoundException ex)
        {
            throw new InvalidOperationException($"The GA4 property returned an unknown reporting time zone '{timeZoneId}'.", ex);
        }
        catch (InvalidTimeZoneException ex)
        {
            throw new InvalidOperationException($"The GA4 property returned an invalid reporting time zone '{timeZoneId}'.", ex);
        }
    }

    public static (DateRange previousRange, DateRange mostRecentRange) GetDateRangesFromPeriodLength(
        AiTools.Features.Google.Statistic.PeriodLength period,
        TimeZoneInfo reportingTimeZone,
        DateTimeOffset now)
    {
        // Day boundaries follow the property's time zone, not the server's; daily periods then end
        // yesterday, leaving out the unfinished current day.
        var reportingNow = TimeZoneInfo.ConvertTime(now, reportingTimeZone);
        var anchorDate = reportingNow.Date;

        if (period.GetPeriodType() == Data.Types.GscPeriodType.Daily)
        {
            anchorDate = anchorDate.AddDays(-1);
        }
        else if (period.GetPeriodType() == Data.Types.GscPeriodType.Weekly)
        {
            // Sunday is counted as 7, so the anchor is always the last Sunday before today: a
            // Wednesday steps back 3 days and a Sunday a full 7.
            var day = (int)anchorDate.DayOfWeek;
            if (day == 0) day = 7;
            anchorDate = anchorDate.AddDays(-day);
        }
        else if (period.GetPeriodType() == Data.Types.GscPeriodType.Monthly)
        {
            var firstOfThisMonth = new DateTime(anchorDate.Year, anchorDate.Month, 1);
            // Monthly periods end on the last day of the previous month.
            anchorDate = firstOfThisMonth.AddDays(-1);
        }

        var mostRecentFromDate = anchorDate.GetFromDateWithPeriodLength(period);
        // The previous range ends the day before the recent one starts and is sized by the same
        // period rule. For a weekly-typed 7-day period on Wednesday the 17th, the recent range is
        // the 8th to the 14th and the previous one the 1st to the 7th.
        var previousToDate = mostRecentFromDate.AddDays(-1);
        var previousFromDate = previousToDate.GetFromDateWithPeriodLength(period);

        var previousRange = new DateRange { FromDate = previousFromDate, ToDate = previousToDate };
        var mostRecentRange = new DateRange { FromDate = mostRecentFromDate, ToDate = anchorDate };

        return (previousRange, mostRecentRange);
    }
}
