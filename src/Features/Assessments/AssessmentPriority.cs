namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

/// <summary>
/// Priority from Low (1) to Critical (4); 0 is unnamed.
/// </summary>
public enum AssessmentPriority
{
    Low = 1,
    Medium,
    High, 
    Critical
}
