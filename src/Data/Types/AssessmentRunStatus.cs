/*
 * Run states with fixed values; StopRequested (2) and Stop (3) are separate states.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum AssessmentRunStatus
{
    Queued = 0,
    Running = 1,
    StopRequested = 2,
    Stop = 3,
    Completed = 4,
    Failed = 5
}
