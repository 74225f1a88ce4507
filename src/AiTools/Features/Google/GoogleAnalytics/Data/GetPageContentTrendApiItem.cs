/*
 * One row of a page traffic trend, holding the metrics for a single date within a named date
 * range.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data
{
    public record GetPageContentTrendApiItem
    {
        /// <summary>
        /// Names the date range this row belongs to and defaults to empty, never null.
        /// </summary>
        public string DateRangeName { get; set; } = string.Empty;

        public string Date { get; set; } = string.Empty;

        public long Views { get; set; }

        /// <summary>
        /// In seconds.
        /// </summary>
        public decimal EngagementDurationSeconds { get; set; }

        public long ActiveUsers { get; set; }

        public long Sessions { get; set; }

        public long EngagedSessions { get; set; }

        public long KeyEvents { get; set; }
    }
}
