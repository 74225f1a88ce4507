/*
 * Flat projection of an issue-to-page link, with the page's site profile and the link's resolution
 * flag.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class IssuePageContentIssueProjected
{
    public Guid Id { get; set; }
    public Guid ContentIssueId { get; set; }
    public Guid IssuePageId { get; set; }
    public Guid SiteProfileId { get; set; }
    public bool IsResolved { get; set; }
}
