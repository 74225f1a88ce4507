/*
 * Lifecycle states of an issue scan run; Queued is the default 0.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Types;

public enum IssueScanRunStatus
{
    Queued,
    Running,
    Completed,
    Failed,
    Cancelled
}
