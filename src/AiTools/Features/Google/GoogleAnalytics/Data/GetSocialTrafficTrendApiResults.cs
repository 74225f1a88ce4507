/*
 * Holds a social traffic trend: a currency code and items that pair a source with named decimal
 * values over a date range.
 */
using System;
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetSocialTrafficTrendApiResults : GoogleAnalyticsDataApiResults
    {
        public string CurrencyCode { get; set; } = string.Empty;
        public IEnumerable<SocialTrafficTrendApiItem> Items { get; set; } = [];
    }

    public record SocialTrafficTrendApiItem
    {
        public DateRange DateRange { get; set; }

        /// <summary>
        /// Kept beside DateRange, so any code that reads or sets it gets a compiler warning.
        /// </summary>
        [Obsolete("Use DateRange instead.")]
        public DateTime Date { get; set; }
        public string Source { get; set; } = string.Empty;

        /// <summary>
        /// Defaults to an empty dictionary rather than null.
        /// </summary>
        public IReadOnlyDictionary<string, decimal> Values { get; set; } = new Dictionary<string, decimal>();
    }
}
