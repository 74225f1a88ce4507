/*
 * Per-page states within an assessment run, with explicit stored values 0 to 4.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum AssessmentRunPageStatus
{
    Pending = 0,
    Running = 1,
    Completed = 2,
    Failed = 3,
    Skipped = 4
}
