/*
 * Query projection pairing an audit page with one content version and that version's optional SEO
 * score.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public record AuditPageVersionProjected
{
    public Guid AuditPageId { get; set; }
    public Guid? AuditPageVersionId { get; set; }
    public int VersionId { get; set; }
    public int? SeoScore { get; set; }
}
