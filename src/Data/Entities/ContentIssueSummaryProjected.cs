/*
 * Grouped issue count for each issue type, work bucket and resolution state, used in summary
 * reports.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class ContentIssueSummaryProjected
{
    public int ContentIssueType { get; set; }
    public int RecordCount { get; set; }
    public string WorkBucket { get; set; } = string.Empty;
    public string ResolutionState { get; set; } = string.Empty;
}
