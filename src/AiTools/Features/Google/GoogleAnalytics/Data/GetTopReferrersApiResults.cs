/*
 * Holds a top-referrers result: the referral session total and one entry per referring source with
 * its session count.
 */
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetTopReferrersApiResults : GoogleAnalyticsDataApiResults
    {
        public int TotalReferralSessions { get; set; }

        /// <summary>
        /// Defaults to an empty collection rather than null.
        /// </summary>
        public IEnumerable<TopReferrerApiItem> Referrers { get; set; } = [];
    }

    public record TopReferrerApiItem
    {
        public string Source { get; set; } = string.Empty;

        public int Sessions { get; set; }
    }
}
