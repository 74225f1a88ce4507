/*
 * A site profile joined with issue totals for reporting. Id, IsMainLanguage and SiteDefinitionId
 * are nullable here, unlike in SiteProfile. Category is read as the SiteProfileCategory enum, not
 * the stored int.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class SiteProfileProjected
{
    public Guid? Id { get; set; }
    public bool? IsMainLanguage { get; set; }
    public Guid? SiteDefinitionId { get; set; }
    public string Language { get; set; } = string.Empty;
    public DateTimeOffset? LastScanned { get; set; }
    public int TotalIssues { get; set; }
    public int TotalItems { get; set; }
    public SiteProfileCategory Category { get; set; }
    public int TotalMissing { get; set; }
    public int TotalReview { get; set; }
    public int TotalGenerate { get; set; }
    public int TotalIssuePages { get; set; }
    public int TotalUnresolvedIssuePages { get; set; }
}
