/*
 * Converts between AssessmentType and the five assessment LogType values in both directions. The
 * forward mapping throws for an unmapped assessment, while the reverse reports failure through its
 * return value.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Types;

public static class LogTypeExtensions
{
    public static LogType ToLogType(this AssessmentType assessmentType)
    {
        return assessmentType switch {
            AssessmentType.Seo => LogType.AssessmentSeo,
            AssessmentType.Performance => LogType.AssessmentPerformance,
            AssessmentType.Accessibility => LogType.AssessmentAccessibility,
            AssessmentType.Security => LogType.AssessmentSecurity,
            AssessmentType.Search => LogType.AssessmentSearch,
            _ => throw new ArgumentOutOfRangeException(nameof(assessmentType), assessmentType, null)
        };
    }

    public static bool TryGetAssessmentType(this LogType logType, out AssessmentType assessmentType)
    {
        // Non-assessment log types still set the out value to Seo, so callers must check the
        // returned bool before using it.
        assessmentType = logType switch {
            LogType.AssessmentSeo => AssessmentType.Seo,
            LogType.AssessmentPerformance => AssessmentType.Performance,
            LogType.AssessmentAccessibility => AssessmentType.Accessibility,
            LogType.AssessmentSecurity => AssessmentType.Security,
            LogType.AssessmentSearch => AssessmentType.Search,
            _ => AssessmentType.Seo
        };

        // Lists the same five values as the switch above, so both must change together.
        return logType is LogType.AssessmentSeo or LogType.AssessmentPerformance or LogType.AssessmentAccessibility or
            LogType.AssessmentSecurity or LogType.AssessmentSearch;
    }
}
