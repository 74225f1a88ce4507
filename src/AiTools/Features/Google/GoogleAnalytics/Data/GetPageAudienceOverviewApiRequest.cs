/*
 * Carries a visitor-overview query for one page across several date ranges, optionally narrowed to
 * a host name.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageAudienceOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        /// <summary>
        /// Gives one end date per range, and none when DateRanges is null.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

        public IEnumerable<DateRange> DateRanges { get; set; } = [];

        public string PagePath { get; set; } = string.Empty;

        public string HostName { get; set; }
    }
}
