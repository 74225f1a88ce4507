/*
 * Holds the result of one scan check; all properties are init-only, so they are fixed once the
 * object initializer runs, and the nullable fields stay null when a check does not supply them.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Features.Assessments;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

public sealed class AssessmentScanCheck
{
    /// <summary>
    /// Has no default, so it stays null unless set, unlike the other strings, which start empty.
    /// </summary>
    public string CheckId { get; init; }
    public string Engine { get; init; } = string.Empty;
    public string RuleId { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to "page" when no other scope is given.
    /// </summary>
    public string IssueScope { get; init; } = "page";
    public AssessmentCategory Category { get; init; }
    public AssessmentSeverity Severity { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Message { get; init; } = string.Empty;
    public double Score { get; init; }
    public double MaxScore { get; init; }
    public int? Priority { get; init; }
    public AssessmentResponsibility? Responsibility { get; init; }
    public AssessmentDifficulty? Difficulty { get; init; }
    public string? Standard { get; init; }
    public string? StandardLevel { get; init; }
    public Dictionary<string, object?>? AdditionalData { get; init; }
    public IEnumerable<AssessmentDetail>? AssessmentDetails { get; init; }
}
