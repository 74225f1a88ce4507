/*
 * Carries a device-category query for one page over a single date range.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageDeviceCategoriesApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        /// <summary>
        /// This always holds exactly one entry, which is null when DateRange is null.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];
        
        public DateRange DateRange { get; set; } = new();

        public string PagePath { get; set; } = string.Empty;
    }
}
