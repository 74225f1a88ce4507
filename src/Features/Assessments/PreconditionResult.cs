/*
 * Holds the outcome of one precondition check: its type, an optional severity and a message.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

public class PreconditionResult
{
    public string CheckType { get; set; } = string.Empty;
    public AssessmentSeverity? Severity { get; set; }
    public string Message { get; set; }
}
