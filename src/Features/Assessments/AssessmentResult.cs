/*
 * Carries one check's outcome: severity, message, optional details and extra data, plus score
 * figures that only this assembly can set or read.
 */
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public class AssessmentResult
{
    /// <summary>
    /// The severity level indicates how critical the assessment result is.
    /// </summary>
    public required AssessmentSeverity Severity { get; set; }

    /// <summary>
    /// Public integer view of the internal Score, produced by MathHelpers.ConvertToInt.
    /// </summary>
    public int ScoreGained => MathHelpers.ConvertToInt(Score);

    /// <summary>
    /// Key/value bag for producer-defined structured data attached to the assessment.
    /// </summary>
    public Dictionary<string, object>? AdditionalData { get; set; }

    public IEnumerable<AssessmentDetail>? AssessmentDetails { get; set; }

    internal double Score { get; set; }

    internal double MaxScore { get; set; }

    internal double CumulativeScore { get; set; }

    public string Message { get; set; } = string.Empty;
}
