/*
 * Holds realtime counts of active users, key events, page views and events for one minute,
 * identified by MinutesAgo.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record RealtimeTrafficByMinuteModel
{
    public int ActiveUsers { get; set; }
    public int KeyEvents { get; set; }
    public int MinutesAgo { get; set; }
    public int ScreenPageViews { get; set; }
    public int EventCount { get; set; }
} 
