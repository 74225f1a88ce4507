/*
 * One row of a list of pages with issues. It carries the page's identity and provider, its total
 * issue count and separate counts for alt text, meta title, meta description and FAQ issues.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class ContentIssuePageListProjected
{
    public int ContentReferenceId { get; set; }
    public string Language { get; set; } = string.Empty;
    public string PageName { get; set; } = string.Empty;
    public string ProviderName { get; set; }
    public int TotalIssueCount { get; set; }
    public int AltTextIssueCount { get; set; }
    public int MetaTitleIssueCount { get; set; }
    public int MetaDescriptionIssueCount { get; set; }
    public int FaqIssueCount { get; set; }
    public int TotalCount { get; set; }
}
