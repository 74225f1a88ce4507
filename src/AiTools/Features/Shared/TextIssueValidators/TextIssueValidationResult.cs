/*
 * Holds one validator's outcome: the kind of text problem found and an optional severity.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public class TextIssueValidationResult
{
    public TextIssueValidationType Type {get; set;}
    public ComplianceSeverity? Severity { get; set; }
}
