/*
 * Realtime traffic result holding per-minute rows, where TrafficByMinute starts as an empty array,
 * so an unset result enumerates nothing.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRealtimeTrafficApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<RealtimeTrafficByMinuteModel> TrafficByMinute { get; set; } = Array.Empty<RealtimeTrafficByMinuteModel>();
}
