/*
 * Describes a request for a paged, sorted and searchable list of event performance rows over one
 * date range; the search text feeds the cache key next to the end date.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetEventPerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];
    public override string CacheSearchText => SearchText;

    public DateRange DateRange { get; set; } = new();
    /// <summary>
    /// Offset and Limit both default to zero unless set.
    /// </summary>
    public int Offset { get; set; }
    public int Limit { get; set; }
    /// <summary>
    /// Without other settings, rows sort by eventCount, largest first.
    /// </summary>
    public string SortBy { get; set; } = "eventCount";
    public bool SortDesc { get; set; } = true;
    public bool IsKeyEvent { get; set; }
    public bool AggregateByEventName { get; set; }
    public string SearchText { get; set; }
}
