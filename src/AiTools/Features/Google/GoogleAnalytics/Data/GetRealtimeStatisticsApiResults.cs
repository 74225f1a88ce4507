/*
 * Realtime statistics result with active users over the last thirty minutes and in the previous
 * minute, plus a breakdown by device.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRealtimeStatisticsApiResults : GoogleAnalyticsDataApiResults
{
    public int ActiveUsersLast30Minutes { get; set; }

    public int ActiveUsersPreviousMinute { get; set; }

    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    public IEnumerable<RealtimeDeviceModel> DeviceBreakdown { get; set; } = System.Array.Empty<RealtimeDeviceModel>();
}
