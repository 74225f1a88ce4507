/*
 * Models one assessment type's scan outcome and the service payload it comes from. Batch responses
 * are matched to a type by case-insensitive name and converted, with the status text deciding
 * success or skip. Skipped and Failed build results without calling the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

public sealed class AssessmentPageScanResult
{
    public string Id { get; init; }

    public string Status { get; init; } = string.Empty;

    public bool IsSuccess { get; init; }

    public bool IsSkipped { get; init; }

    public string ErrorMessage { get; init; }
    /// <summary>
    /// True for every converted service result and for failures the service reported itself; false
    /// for local failures such as an unparseable body or a thrown exception.
    /// </summary>
    internal bool ErrorRecordedInAnalyzer { get; init; }

    public IReadOnlyCollection<AssessmentScanCheck> Checks { get; init; } = Array.Empty<AssessmentScanCheck>();

    public IReadOnlyCollection<AssessmentScanArtifact> Artifacts { get; init; } = Array.Empty<AssessmentScanArtifact>();

    /// <summary>
    /// Zero on skipped and failed results, because those factories never set it.
    /// </summary>
    public double Score { get; init; }

    internal static AssessmentPageScanResult FromResponse(
        AssessmentPageScanResponse response,
        IReadOnlyCollection<AssessmentScanArtifact> artifacts)
    {
        // Status is compared after trimming and lower-casing, so " Completed " counts as success.
        // Any other status leaves both flags false, while Status keeps the raw text.
        var normalizedStatus = response.Status.Trim().ToLowerInvariant();

        return new AssessmentPageScanResult
        {
            Id = response.Id,
            Status = response.Status,
            IsSuccess = normalizedStatus == "completed",
            IsSkipped = normalizedStatus == "skipped",
            ErrorMessage = response.ErrorMessage,
            ErrorRecordedInAnalyzer = true,
            Score = response.Score,
            Checks = response.Checks,
            Artifacts = artifacts,
        };
    }

    internal static AssessmentPageScanResult FromBatchResponse(
        AssessmentType assessmentType,
        AssessmentPageScanBatchResponse response)
    {
        // The first entry whose type name matches wins; for example, Accessibility matches
        // "accessibility".
        var match = response.Assessments.FirstOrDefault(item =>
            string.Equals(item.AssessmentType, assessmentType.ToString(), StringComparison.OrdinalIgnoreCase));

        return match is null
            ? Failed($"Analyzer Service returned no result for assessment type {assessmentType}.")
            : FromResponse(match, match.Artifacts);
    }

    /// <summary>
    /// The skip reason is stored in ErrorMessage, and IsSuccess stays false.
    /// </summary>
    public static AssessmentPageScanResult Skipped(string reason = null)
    {
        return new AssessmentPageScanResult
        {
            Status = "skipped",
            IsSkipped = true,
            ErrorMessage = reason,
        };
    }

    /// <summary>
    /// Status is "failed", while IsSuccess, IsSkipped and Score keep their defaults.
    /// </summary>
    public static AssessmentPageScanResult Failed(
        string message,
        bool errorRecordedInAnalyzer = false)
    {
        return new AssessmentPageScanResult
        {
            Status = "failed",
            ErrorMessage = message,
            ErrorRecordedInAnalyzer = errorRecordedInAnalyzer,
        };
    }
}

/// <summary>
/// One assessment's entry in the service's batch reply, with the assessment type given as text.
/// </summary>
internal sealed class AssessmentPageScanResponse
{
    public string Id { get; init; }

    public string AssessmentType { get; init; } = string.Empty;

    public string Status { get; init; } = string.Empty;

    public string ErrorMessage { get; init; }

    public double Score { get; init; }

    public IReadOnlyCollection<AssessmentScanCheck> Checks { get; init; } = Array.Empty<AssessmentScanCheck>();

    public IReadOnlyCollection<AssessmentScanArtifact> Artifacts { get; init; } = Array.Empty<AssessmentScanArtifact>();
}

internal sealed class AssessmentPageScanBatchResponse
{
    public IReadOnlyCollection<AssessmentPageScanResponse> Assessments { get; init; } = Array.Empty<AssessmentPageScanResponse>();
}

/// <summary>
/// A reference to an output the service stored for an assessment: its id, kind and media type.
/// </summary>
public sealed class AssessmentScanArtifact
{
    public string ArtifactId { get; init; } = string.Empty;

    public string Type { get; init; } = string.Empty;

    public string ContentType { get; init; } = string.Empty;
}
