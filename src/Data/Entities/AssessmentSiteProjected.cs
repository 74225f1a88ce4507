/*
 * Read model for one site's assessment. It holds its profile and site definition ids, the time it
 * was last scanned, five nullable scores and its language.
 */
namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class AssessmentSiteProjected
{
    public Guid SiteProfileId { get; set; }
    public Guid SiteDefinitionId { get; set; }
    public DateTimeOffset? LastScanned { get; set; }
    public double? SeoScore { get; set; }
    public double? PerformanceScore { get; set; }
    public double? AccessibilityScore { get; set; }
    public double? SecurityScore { get; set; }
    public double? SearchScore { get; set; }
    public string Language { get; set; } = string.Empty;
}
