namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

/// <summary>
/// Check outcome severity: Pass is 1, Warning 2 and Error 3.
/// </summary>
public enum AssessmentSeverity
{
    Pass = 1,
    Warning,
    Error
}
