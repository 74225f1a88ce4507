/*
 * Response shapes for the analyzer's rule endpoints: one row per rule from /rules, aggregate
 * counts from /rules/summary, and per-page counts from /rules/affected-pages. Numeric
 * classifications such as category, severity and priority are carried as raw integers and not
 * mapped to enums here.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal sealed class AnalyzerRuleResult
{
	public string RuleId { get; init; } = string.Empty;

	public string Title { get; init; } = string.Empty;

	public Guid? SiteDefinitionId { get; init; }

	/// <summary>
	/// This GUID, not the string RuleId, is the form GetAffectedPagesAsync takes as
	/// assessmentRuleId.
	/// </summary>
	public Guid AssessmentRuleId { get; init; }

	public int Category { get; init; }

	public int Severity { get; init; }

	public int Priority { get; init; }

	public int? Difficulty { get; init; }

	public string SiteIssueDetails { get; init; }

	public string Standard { get; init; }

	public string StandardLevel { get; init; }

	public int? Responsibility { get; init; }

	public int AffectedPageCount { get; init; }

	/// <summary>
	/// A long, whereas AnalyzerAffectedPage.CheckCount is an int.
	/// </summary>
	public long CheckCount { get; init; }
}

internal sealed class AnalyzerRuleSummary
{
	public int TotalIssueCount { get; init; }

	public int ErrorCount { get; init; }

	public int WarningCount { get; init; }

	public long CheckCount { get; init; }

	public int ErrorPageCount { get; init; }

	public int TotalPageCount { get; init; }

	public int CriticalCount { get; init; }

	public int HighCount { get; init; }

	public int MediumCount { get; init; }

	public int LowCount { get; init; }

	public int ContentEditingCount { get; init; }

	public int DevelopmentCount { get; init; }

	public int VisualDesignCount { get; init; }

	public int UxDesignCount { get; init; }
}

internal sealed class AnalyzerAffectedPage
{
	/// <summary>
	/// Non-nullable, unlike the other models' IssuePageId, so a missing value deserializes to
	/// Guid.Empty.
	/// </summary>
	public Guid IssuePageId { get; init; }

	public string ContentReference { get; init; }

	public string PageName { get; init; } = string.Empty;

	public string Language { get; init; } = string.Empty;

	public int CheckCount { get; init; }
}
