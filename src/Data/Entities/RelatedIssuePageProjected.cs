/*
 * A page linked to a source issue page, with its identity, language, site profile and a flag for
 * read permission.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class RelatedIssuePageProjected
{
    public Guid Id { get; set; }
    public int ContentReferenceId { get; set; }
    public string Language { get; set; } = string.Empty;
    public Guid SiteProfileId { get; set; }
    public string PageName { get; set; } = string.Empty;
    public string ProviderName { get; set; }
    public Guid SourceIssuePageId { get; set; }
    public bool HasReadPermission { get; set; }
}
