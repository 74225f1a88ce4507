/*
 * Holds one row of the analyzer's latest-assessment list, deserialized from the /api/Result
 * response. Text fields default to empty strings; ContentReference, PageName and ErrorMessage may
 * stay null.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal sealed class AnalyzerAssessmentListItem
{
	public string Id { get; init; } = string.Empty;

	public Guid? SiteProfileId { get; init; }

	public Guid? IssuePageId { get; init; }

	public Guid? SiteDefinitionId { get; init; }

	public string ContentReference { get; init; }

	/// <summary>
	/// Kept as text as received, not as the AssessmentType enum.
	/// </summary>
	public string AssessmentType { get; init; } = string.Empty;

	public string Url { get; init; } = string.Empty;

	public string Language { get; init; } = string.Empty;

	public string Status { get; init; } = string.Empty;

	public string PageName { get; init; }

	public string ErrorMessage { get; init; }

	public DateTimeOffset ScannedAtUtc { get; init; }

	public double Score { get; init; }
}
