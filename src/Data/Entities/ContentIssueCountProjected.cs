/*
 * Query projection giving an issue type and how many issues have that type.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class ContentIssueCountProjected
{
    public int ContentIssueType { get; set; }
    public int ContentIssueTypeCount { get; set; }
}
