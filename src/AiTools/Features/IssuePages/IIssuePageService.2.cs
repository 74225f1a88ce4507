/*
 * Reads issue pages with their statistics, either one by ID or as a list with an optional search.
 * Neither call takes a cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssuePages;

public interface IIssuePageService
{
    /// <summary>
    /// Returns one page with statistics by page ID.
    /// </summary>
    Task<GetIssuePageResponse> GetAsync(GetIssuePageInput input);

    /// <summary>
    /// Lists pages with statistics for the selected site and optional search.
    /// </summary>
    Task<ListIssuePageResponse> ListAsync(ListIssuePageInput input);
}
