/*
 * Content issue row extended with its issue-page link, the link's resolution flag and whether the
 * issue is related.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class ContentIssueProjected : ContentIssue
{
    public bool IsResolved { get; set; }   
    public Guid SourceIssuePageId { get; set; }   
    public Guid IssuePageId { get; set; }   
    public bool IsRelated { get; set; }
}
