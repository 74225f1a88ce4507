/*
 * Score summary for one issue page in one language, with nullable SEO, security, accessibility,
 * performance and search scores, plus the content id and provider name.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Data.Entities;

public class PageAssessmentProjected
{
    public Guid IssuePageId { get; set; }
    public Guid SiteProfileId { get; set; }
    public string Language { get; set; } = string.Empty;
    public int? SeoScore { get; set; }
    public int? SecurityScore { get; set; }
    public int? AccessibilityScore { get; set; }
    public int? PerformanceScore { get; set; }
    public int? SearchScore { get; set; }
    public int ContentId { get; set; }
    public string ProviderName { get; set; }
}
