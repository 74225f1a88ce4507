/*
 * Carries a top-events query for one page over several date ranges, with an optional host name, a
 * key-event filter and a row limit.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageTopEventsComparisonApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        /// <summary>
        /// A null list gives no dates, and a null range gives a null entry.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

        public IEnumerable<DateRange> DateRanges { get; set; } = [];

        public string PagePath { get; set; } = string.Empty;

        public string HostName { get; set; }

        public bool OnlyKeyEvent { get; set; } = false;

        public int Limit { get; set; } = 0;
    }
}
