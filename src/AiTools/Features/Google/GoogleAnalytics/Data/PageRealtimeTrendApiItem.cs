/*
 * Holds one per-minute trend point, keyed by minutes ago, with its active users, event count and
 * page views.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record PageRealtimeTrendApiItem {
    public int MinutesAgo { get; set; }
    public long ActiveUsers { get; set; }
    public long EventCount { get; set; }
    public long PageViews { get; set; }
}
