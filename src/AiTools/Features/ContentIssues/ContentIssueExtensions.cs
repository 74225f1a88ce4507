/*
 * Decides which content issue types may use the rendered page as their source text when no source
 * property is named.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public static class ContentIssueExtensions
{
    #region Methods

    public static bool SupportPageContentAsSource(this ContentIssue contentIssue)
    {
        return ((ContentIssueType)contentIssue.ContentIssueType).SupportPageContentAsSource();
    }

    /// <summary>
    /// Link, text and FAQ issues return true. Every other type, image included, returns false.
    /// </summary>
    public static bool SupportPageContentAsSource(this ContentIssueType contentIssueType)
    {
        switch (contentIssueType)
        {
            case ContentIssueType.Link:
            case ContentIssueType.Text:
            case ContentIssueType.Faq:
                return true;
            default:
                return false;
        }
    }

    #endregion
}
