/*
 * Wraps realtime breakdown rows in the shared Google Analytics result record; Items starts empty
 * rather than null.
 */
using System;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRealtimeBreakdownApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<RealtimeBreakdownApiItem> Items
    {
        get;
        set;
    } = Array.Empty<RealtimeBreakdownApiItem>();

}
