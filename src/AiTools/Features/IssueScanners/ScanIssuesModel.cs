/*
 * Carries one site's scan statistics for one language: issue counts by state, item total and last
 * scan time. CompletedPercent is not stored. It is computed from these totals by StatisticHelpers
 * on every read.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public class ScanIssuesModel : IIssueStatisticModel
{
    public Guid Id { get; set; }
    public string Language { get; set; } = string.Empty;
    public string SiteName { get; set; } = string.Empty;
    public Guid SiteDefinitionId { get; set; }
    public int TotalIssues { get; set; }
    public int TotalItems { get; set; }
    public int TotalMissing { get; set; }
    public int TotalReview { get; set; }
    public int TotalResolved { get; set; }
    public DateTimeOffset? LastScanned { get; set; }

    public int? CompletedPercent => StatisticHelpers.CalculateCompletedPercent(this);
}
