/*
 * Paged issue models plus the display name of the list's language, which is empty by default
 * rather than null.
 */
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public class ListContentIssuesResponse : PagedListResponse<ContentIssueModel>
{
    public string LanguageName { get; set; } = string.Empty;
}
