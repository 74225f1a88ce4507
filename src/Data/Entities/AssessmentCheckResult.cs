/*
 * Defines the stored row for one check result and the flat shapes that aggregate queries over
 * those rows are read into. AssessmentCheckResult holds AssessmentType, Category and Severity as
 * plain ints. The other classes are result shapes for per-site scores, per-checker counts,
 * affected-page lists and page summaries, and the checker-scoped page row extends the general one
 * with Severity.
 */
using System;
using Dorvatix.CMS.AiAssistant.Data.Types;
namespace Dorvatix.CMS.AiAssistant.Data.Entities;
public class AssessmentCheckResult : BaseEntity
{
    /// <summary>
    /// Name of the table these result rows are stored in, kept as a constant on the entity.
    /// </summary>
    public const string TableName = "tblDorvatixAiToolsAssessmentCheckResult";
    public Guid SiteProfileId { get; set; }
    /// <summary>
    /// Nullable, so a result may have no page attached.
    /// </summary>
    public Guid? IssuePageId { get; set; }
    /// <summary>
    /// Held as an int, while the repository methods filter by the AssessmentType enum.
    /// </summary>
    public int AssessmentType { get; set; }
    public int Category { get; set; }
    public double Score { get; set; }
    public int Severity { get; set; }
    public double MaxScore { get; set; }
    public string AdditionalData { get; set; }
    public Guid RuleId { get; set; }
    public string Message { get; set; } = string.Empty;
    public Guid? IssueCheckerId { get; set; }
    public string Explanations { get; set; }
}
public class AssessmentScoreProjected
{
    public Guid SiteProfileId { get; set; }
    public Guid SiteDefinitionId { get; set; }
    public string Language { get; set; } = string.Empty;
    public int AssessmentType { get; set; }
    /// <summary>
    /// Nullable, so a row may carry no score.
    /// </summary>
    public int? Score { get; set; }
}
public class AssessmentCheckerCountProjected
{
    public Guid IssueCheckerId { get; set; }
    public int PassPageCount { get; set; }
    public int WarningPageCount { get; set; }
    public int ErrorPageCount { get; set; }

    /// <summary>
    /// The highest severity of a checker's results on one page, named in the counting query.
    /// </summary>
    public int Severity { get; set; }
}
public class AssessmentIssueCountProjected
{
    public Guid IssueCheckerId { get; set; }
    public bool IsPageIssue { get; set; }
    public int IssueCount { get; set; }
}
public class AffectedAssessmentPageProjected
{
    public Guid IssuePageId { get; set; }
    public int ContentId { get; set; }
    public string Language { get; set; } = string.Empty;
    public string ProviderName { get; set; }
    public int PageScore { get; set; }
    public int IssueCount { get; set; }
    public DateTimeOffset? LastCheck { get; set; }
}
public class IssueCheckerAffectedAssessmentPageProjected : AffectedAssessmentPageProjected
{
    public Guid? IssueCheckerId { get; set; }

    /// <summary>
    /// Adds severity to the general affected-page row, for lists scoped to a single checker.
    /// </summary>
    public int Severity { get; set; }
}
public class AssessmentPageSummaryProjected
{
    public int TotalPages { get; set; }
    /// <summary>
    /// Nullable, so an absent average stays distinct from an average of zero.
    /// </summary>
    public int? AverageScore { get; set; }
    public int PagesWithIssues { get; set; }
    public int CriticalPages { get; set; }
    public int HealthyPages { get; set; }
    public DateTimeOffset? LastChecked { get; set; }
}
