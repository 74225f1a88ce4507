/*
 * Asks for a user mix overview across several date ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionUserMixOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// One end date per range; a null list yields none, and a null range yields a null entry.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? Array.Empty<string?>();

    public IEnumerable<DateRange> DateRanges
    {
        get;
        set;
    } = Array.Empty<DateRange>();
}
