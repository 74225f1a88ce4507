/*
 * Entity for one row of the assessment table, keyed by IssuePageId, holding a raw ScoreHistory
 * string and one nullable scan timestamp per assessment type. GetAssessmentScanned picks the
 * timestamp that matches an AssessmentType, using the same mapping as the repository's
 * GetScannedColumn.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities
{
    public class IssuePageAssessment : BaseEntity
    {
        public const string TableName = "tblDorvatixAiToolsIssuePageAssessment";

        public Guid IssuePageId { get; set; }

        /// <summary>
        /// Kept as text; the repository stores blank or "{}" values as null on insert and update.
        /// </summary>
        public string ScoreHistory { get; set; }

        public DateTimeOffset? SeoScanned { get; set; }

        public DateTimeOffset? SecurityScanned { get; set; }

        public DateTimeOffset? AccessibilityScanned { get; set; }

        public DateTimeOffset? PerformanceScanned { get; set; }

        public DateTimeOffset? SearchScanned { get; set; }

        /// <summary>
        /// Unlisted AssessmentType values throw ArgumentOutOfRangeException; a null result only
        /// means no time is stored for that type.
        /// </summary>
        public DateTimeOffset? GetAssessmentScanned(AssessmentType assessmentType)
        {
            switch (assessmentType)
            {
                case AssessmentType.Seo:
                    return SeoScanned;
                case AssessmentType.Security:
                    return SecurityScanned;
                case AssessmentType.Accessibility:
                    return AccessibilityScanned;
                case AssessmentType.Performance:
                    return PerformanceScanned;
                case AssessmentType.Search:
                    return SearchScanned;
                default:
                    throw new ArgumentOutOfRangeException(nameof(assessmentType), assessmentType, null);
            }
        }
    }
}
