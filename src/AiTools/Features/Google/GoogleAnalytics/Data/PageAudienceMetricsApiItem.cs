/*
 * Holds a page's active, new and returning user counts for one named date range.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record PageAudienceMetricsApiItem
    {
        public string DateRangeName { get; set; } = string.Empty;

        public long ActiveUsers { get; set; }

        public long NewUsers { get; set; }

        public long ReturningActiveUsers { get; set; }
    }
}
