/*
 * Shapes landing-page trend results: each item pairs a date range with per-page metric values, and
 * the results record gathers those items with a currency code. Strings and collections start empty
 * rather than null.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record LandingPageTrendMetricsApiItem
    {
        public string LandingPage { get; set; } = string.Empty;

        public decimal Value { get; set; }
    }

    public record LandingPageTrendApiItem
    {
        /// <summary>
        /// Unlike the collections, this starts null until assigned.
        /// </summary>
        public DateRange DateRange { get; set; }

        public IEnumerable<LandingPageTrendMetricsApiItem> LandingPages { get; set; }
            = Array.Empty<LandingPageTrendMetricsApiItem>();
    }

    public record GetLandingPageTrendApiResults : GoogleAnalyticsDataApiResults
    {
        public string CurrencyCode { get; set; } = string.Empty;

        public IEnumerable<LandingPageTrendApiItem> Items { get; set; } = Array.Empty<LandingPageTrendApiItem>();
    }
}
