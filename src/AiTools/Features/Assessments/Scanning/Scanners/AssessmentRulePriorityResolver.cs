/*
 * Maps a numeric rule priority onto Low, Medium, High or Critical.
 */
using Dorvatix.CMS.AiAssistant.Features.Assessments;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

internal static class AssessmentRulePriorityResolver
{
    internal static AssessmentPriority FromPriority(int? priority)
    {
        // Null and unknown values, such as 0 or 5, fall back to Medium, the same as 2.
        return priority switch
        {
            1 => AssessmentPriority.Low,
            2 => AssessmentPriority.Medium,
            3 => AssessmentPriority.High,
            4 => AssessmentPriority.Critical,
            _ => AssessmentPriority.Medium,
        };
    }
}
