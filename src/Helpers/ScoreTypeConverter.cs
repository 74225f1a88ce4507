/*
 * Translates an assessment type into the one internal score type that matches it, through a single
 * static switch expression.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Helpers
{
    public class ScoreTypeConverter
    {
        public static ScoreType GetScoreType(AssessmentType assessmentType)
        {
            // Values outside the five listed cases, such as an undefined enum number, throw
            // ArgumentOutOfRangeException instead of mapping to a default score type.
            return assessmentType switch
            {
                AssessmentType.Seo => ScoreType.InternalSeo,
                AssessmentType.Performance => ScoreType.InternalPerformance,
                AssessmentType.Accessibility => ScoreType.InternalAccessibility,
                AssessmentType.Security => ScoreType.InternalSecurity,
                AssessmentType.Search => ScoreType.InternalSearch,
                _ => throw new ArgumentOutOfRangeException(nameof(assessmentType), assessmentType, null)
            };
        }
    }
}
