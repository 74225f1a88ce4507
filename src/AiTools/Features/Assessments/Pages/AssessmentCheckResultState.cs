/*
 * Three assessment check result states, numbered implicitly: Completed 0, Current 1,
 * CompletedAndCurrent 2.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Pages;

public enum AssessmentCheckResultState
{
    Completed,
    Current,
    CompletedAndCurrent
}
