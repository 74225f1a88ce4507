/*
 * Holds visit, engagement, key event and revenue figures shared by page and country rows, which
 * derive from this record and so gain any property added here.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record AiTrafficTopMetricsApiModel
    {
        /// <summary>
        /// Counts are int, while rates, durations and money are decimal.
        /// </summary>
        public int Sessions { get; set; }
        public int EngagedSessions { get; set; }
        public decimal SessionKeyEventRate { get; set; }
        public decimal AverageSessionDuration { get; set; }
        public decimal AverageEngagementTimePerSession { get; set; }
        public decimal BounceRate { get; set; }
        public int KeyEvents { get; set; }
        public decimal PurchaseRevenue { get; set; }
        public decimal TotalRevenue { get; set; }
        public decimal EngagementRate { get; set; }
        public int EventCount { get; set; }
        public decimal EventValue { get; set; }
    }
}
