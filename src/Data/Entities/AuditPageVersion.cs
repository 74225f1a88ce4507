/*
 * Stored record of one version of an audited page, linked through AuditPageId, with nullable SEO,
 * accessibility and quality-assurance scores.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

internal class AuditPageVersion : BaseEntity
{
    public const string TableName = "tblDorvatixAiAuditPageVersion";

    public Guid AuditPageId { get; set; }
    public int VersionId { get; set; }

    public int? SeoScore { get; set; }
    public int? AccessibilityScore { get; set; }
    public int? QualityAssuranceScore { get; set; }
}
