/*
 * Describes a request for one event's trend over a single date range, with a GscPeriodType chosen
 * alongside it.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetEventOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always yields exactly one cache end date, which is null if DateRange was set to null.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public string EventName { get; set; }
    /// <summary>
    /// Starts as an empty DateRange rather than null, so the cache end date can be read at once.
    /// </summary>
    public DateRange DateRange { get; set; } = new();
    public GscPeriodType PeriodType { get; set; }
}
