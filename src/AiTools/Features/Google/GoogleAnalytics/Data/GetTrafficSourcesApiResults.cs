/*
 * Holds a traffic-sources result: a session total and one item per channel with its session count.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetTrafficSourcesApiResults : GoogleAnalyticsDataApiResults
    {
        public int TotalSessions { get; set; }

        /// <summary>
        /// Defaults to an empty collection rather than null.
        /// </summary>
        public IEnumerable<TrafficSourceApiItem> Items { get; set; } = [];
    }

    public record TrafficSourceApiItem
    {
        public string Channel { get; set; } = string.Empty;

        public int Sessions { get; set; }
    }
}
