/*
 * Describes a request for one event's figures split by a chosen dimension over one date range,
 * paged, sorted and searchable, with the search text also feeding the cache key.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetEventBreakdownApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];
    public override string CacheSearchText => SearchText;

    /// <summary>
    /// EventName starts empty rather than null.
    /// </summary>
    public string EventName { get; set; } = string.Empty;
    /// <summary>
    /// When no dimension is given, the split is by sessionSourceMedium.
    /// </summary>
    public string Dimension { get; set; } = "sessionSourceMedium";
    public DateRange DateRange { get; set; } = new();
    public int Offset { get; set; }
    public int Limit { get; set; }
    /// <summary>
    /// As in the performance request, sorting defaults to eventCount descending.
    /// </summary>
    public string SortBy { get; set; } = "eventCount";
    public bool SortDesc { get; set; } = true;
    public string SearchText { get; set; }
}
