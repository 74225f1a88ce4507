/*
 * Carries an audience-breakdown query for one page that groups by a named dimension across date
 * ranges, with a row limit and a sort order.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageAudienceBreakdownApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        /// <summary>
        /// Each null range gives a null entry, and a null list gives none.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

        public IEnumerable<DateRange> DateRanges { get; set; } = [];

        public string PagePath { get; set; } = string.Empty;

        /// <summary>
        /// This starts as null, unlike PagePath, which starts empty.
        /// </summary>
        public string HostName { get; set; }

        public string Dimension { get; set; } = string.Empty;
        
        public int Limit { get; set; }

        public string SortBy { get; set; } = "activeUsers";

        public bool SortDesc { get; set; } = true;
    }
}
