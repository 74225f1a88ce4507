/*
 * Stored Status values the content issue synchronizer compares with: NotFixed is the status a
 * scan gives a new issue (0, ContentIssueStatus.Unresolved), Ignored the one an editor sets when
 * ignoring an issue (ContentIssueStatus.Ignored).
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal static class ContentIssueStatusCode
{
    public const int NotFixed = IssueStatus.Created;
    public const int Ignored = (int)ContentIssueStatus.Ignored;
}
