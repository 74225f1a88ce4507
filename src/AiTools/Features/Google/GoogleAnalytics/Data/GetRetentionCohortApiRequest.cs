/*
 * Describes a retention cohort request whose cache end date is shifted from the current range by
 * an offset that depends on the period type.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionCohortApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// EndOffset counts weeks, months or days depending on PeriodType; for example, Weekly with
    /// offset 2 adds 14 days to ToDate, and a negative offset moves the date earlier.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => [GoogleAnalyticsDateTimeHelper.FormatGoogleInputDate(
        PeriodType == GscPeriodType.Weekly ? CurrentDateRange.ToDate.AddDays(EndOffset * 7) :
        PeriodType == GscPeriodType.Monthly ? CurrentDateRange.ToDate.AddMonths(EndOffset) :
        CurrentDateRange.ToDate.AddDays(EndOffset))];

    public DateRange CurrentDateRange
    {
        get;
        set;
    }

    public GscPeriodType PeriodType
    {
        get;
        set;
    }

    public int EndOffset
    {
        get;
        set;
    }
}
