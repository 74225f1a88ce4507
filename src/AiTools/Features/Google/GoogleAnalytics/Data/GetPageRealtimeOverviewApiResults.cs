/*
 * Holds the realtime headline counts for one page: active users now and in the previous minute,
 * plus views, events and key events.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageRealtimeOverviewApiResults : GoogleAnalyticsDataApiResults {
    public long ActiveUsers { get; set; }
    public long ActiveUsersPreviousMinute { get; set; }
    public long Views { get; set; }
    public long Events { get; set; }
    public long KeyEvents { get; set; }
}
