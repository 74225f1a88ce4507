/*
 * Holds one source/medium trend query: a date range, a period type, a metric (default "sessions"),
 * a row limit (default 5), and channel group, source and medium strings that stay null unless set.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetTrafficAcquisitionSourceMediumOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        /// <summary>
        /// Yields a single element holding only the range's end date; a null DateRange gives a null
        /// entry instead of throwing.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

        public DateRange DateRange { get; set; } = new();

        public GscPeriodType PeriodType { get; set; }

        public string Metric { get; set; } = "sessions";

        public int Limit { get; set; } = 5;

        public string ChannelGroup { get; set; }

        public string Source { get; set; }

        public string Medium { get; set; }
    }
}
