/*
 * Defines a landing-page distribution query over one date range, limited to 5 pages by default,
 * and its result of whole-number session counts per page plus a total. It takes no metric or
 * period type.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetLandingPageDistributionApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        /// <summary>
        /// Returns only the end date, as the trend requests do.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

        public DateRange DateRange { get; set; } = new();

        public int Limit { get; set; } = 5;
    }

    public record LandingPageDistributionApiItem
    {
        public string LandingPage { get; set; } = string.Empty;

        public int Sessions { get; set; }
    }

    public record GetLandingPageDistributionApiResults : GoogleAnalyticsDataApiResults
    {
        /// <summary>
        /// Stored apart from Items; nothing here ties it to their sum.
        /// </summary>
        public int TotalSessions { get; set; }

        public IEnumerable<LandingPageDistributionApiItem> Items { get; set; } = Array.Empty<LandingPageDistributionApiItem>();
    }
}
