/*
 * Describes a request for one event's overview figures across several date ranges, with one cache
 * end date per range.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetEventOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Yields the end dates in range order; a null range list yields none, while a null range
    /// yields a null entry.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ??[];

    public string EventName { get; set; }
    public IEnumerable<DateRange> DateRanges { get; set; } = [];
}
