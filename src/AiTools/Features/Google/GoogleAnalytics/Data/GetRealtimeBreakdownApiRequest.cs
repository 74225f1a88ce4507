/*
 * Carries a realtime breakdown query for an analytics property: one dimension, a set of metrics, a
 * sort, a row limit and a country.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetRealtimeBreakdownApiRequest : GetGoogleAnalyticsPropertyApiRequest
    {
        public string Dimension { get; set; } = string.Empty;
        public string[] Metrics { get; set; } = [];
        public string SortBy { get; set; } = string.Empty;
        public int Limit { get; set; }

        /// <summary>
        /// Example: "Germany"
        /// </summary>
        public string Country { get; set; }
    }
}
