/*
 * Counts the active users for one device category in realtime data.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record RealtimeDeviceModel
{
    public string DeviceCategory { get; set; } = string.Empty;
    public int ActiveUsers { get; set; }
} 
