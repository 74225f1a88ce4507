/*
 * Shapes for the analyzer's score-history points and for a single page's latest assessment, both
 * deserialized from JSON responses.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments;

internal sealed class AnalyzerScoreHistoryPoint
{
	/// <summary>
	/// The date comes back as a string and is not parsed here.
	/// </summary>
	public string Date { get; init; } = string.Empty;

	public double Score { get; init; }
}

internal sealed class AnalyzerAssessmentResult
{
	public string AssessmentType { get; init; } = string.Empty;

	public string Language { get; init; } = string.Empty;

	public string Status { get; init; } = string.Empty;

	public string Url { get; init; }

	public string Id { get; init; }

	public Guid? SiteProfileId { get; init; }

	public Guid? IssuePageId { get; init; }

	public Guid? SiteDefinitionId { get; init; }

	public string ContentReference { get; init; }

	public string PageName { get; init; }

	/// <summary>
	/// Nullable here, unlike the list item, so a missing scan time reads as null rather than a
	/// default value.
	/// </summary>
	public DateTimeOffset? ScannedAtUtc { get; init; }

	public string ErrorMessage { get; init; }

	/// <summary>
	/// Defaults to an empty collection, so callers can enumerate it without a null check when the
	/// response omits checks.
	/// </summary>
	public IReadOnlyCollection<AssessmentScanCheck> Checks { get; init; } = Array.Empty<AssessmentScanCheck>();

	public double Score { get; init; }
}
