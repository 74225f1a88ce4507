/*
 * Asks for a retention overview across several date ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Yields one end date per range for caching; a null list gives none, and a null range gives a
    /// null entry.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? Array.Empty<string?>();

    public IEnumerable<DateRange> DateRanges
    {
        get;
        set;
    } = Array.Empty<DateRange>();
}
