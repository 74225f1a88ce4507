/*
 * Status values of a stored content issue as the issue sync planner reads them. A scan creates
 * every issue with the entity's default Status 0 (ContentIssueStatus.Unresolved), which is both
 * "created by a scan" and "still open": such an issue is refreshed when a scan finds it again and
 * deleted when a scan no longer finds it. Other statuses (on hold, resolved, ignored) were set by
 * an editor and are kept.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal static class IssueStatus
{
    public const int Created = 0;
    public const int Open = Created;
}
