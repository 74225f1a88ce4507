/*
 * Holds a top-search-engines result: the organic search session total and one entry per search
 * engine source with its session count.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetTopSearchEnginesApiResults : GoogleAnalyticsDataApiResults
    {
        public int TotalOrganicSearchSessions { get; set; }

        /// <summary>
        /// Defaults to an empty collection rather than null.
        /// </summary>
        public IEnumerable<TopSearchEngineApiItem> SearchEngines { get; set; } = [];
    }

    public record TopSearchEngineApiItem
    {
        public string Source { get; set; } = string.Empty;

        public int Sessions { get; set; }
    }
}
