/*
 * Holds the period, sort order and paging for a list of top pages reached from AI assistants.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficTopPagesApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string>? CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();

    /// <summary>
    /// Unless the caller overrides them, rows are sorted by sessions in descending order.
    /// </summary>
    public string? SortBy { get; set; } = "sessions";

    public bool SortDesc { get; set; } = true;

    public int Limit { get; set; } = 0;
    public int Offset { get; set; }
}
