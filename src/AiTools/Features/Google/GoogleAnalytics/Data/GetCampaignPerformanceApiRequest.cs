/*
 * Campaign list request over one date range that can be paged, sorted and searched.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetCampaignPerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => new[]
    {
        DateRange?.EndDate
    };

    /// <summary>
    /// Passes SearchText through unchanged, so it stays null unless a caller sets it.
    /// </summary>
    public override string CacheSearchText => SearchText;

    public DateRange DateRange { get; set; } = new DateRange();

    public int Offset { get; set; }

    public int Limit { get; set; }

    /// <summary>
    /// By default the list sorts by sessions, largest first.
    /// </summary>
    public string SortBy { get; set; } = "sessions";

    public bool SortDesc { get; set; } = true;

    public string SearchText { get; set; }
}
