/*
 * Parameters for breaking down one page's events over date ranges, filtered by path, host and
 * event name, grouped by the given dimensions and capped at Limit rows, which defaults to 5.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageContentEventBreakdownApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        public IEnumerable<DateRange> DateRanges { get; set; } = Array.Empty<DateRange>();

        public string PagePath { get; set; } = string.Empty;

        public string HostName { get; set; } = string.Empty;

        public string EventName { get; set; } = string.Empty;

        public string[] Dimensions { get; set; } = Array.Empty<string>();

        public int Limit { get; set; } = 5;

        public bool OutboundOnly { get; set; }

        /// <summary>
        /// Lists each range's end date for the base request, giving an empty list when DateRanges
        /// is null and a null entry for a null range.
        /// </summary>
        public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? Array.Empty<string>();
    }
}
