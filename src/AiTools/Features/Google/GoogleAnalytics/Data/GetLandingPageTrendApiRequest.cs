/*
 * Holds a landing-page trend query with the same date range, period type, metric and limit
 * defaults as the source/medium request, but without its channel, source and medium strings.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetLandingPageTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        /// <summary>
        /// As in the other requests, a null DateRange becomes one null entry.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

        public DateRange DateRange { get; set; } = new();

        public GscPeriodType PeriodType { get; set; }

        public string Metric { get; set; } = "sessions";

        public int Limit { get; set; } = 5;
    }
}
