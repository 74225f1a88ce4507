/*
 * Pairs a content issue with the corrected text to publish for it. The issue is fixed at
 * construction, while the text can be replaced.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;

public class PublishContentItem
{
    public PublishContentItem(ContentIssue contentIssue, string text)
    {
        ContentIssue = contentIssue;
        Text = text;
    }

    public ContentIssue ContentIssue { get; }
    public string Text { get; set; }
}
