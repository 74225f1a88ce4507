/*
 * One reported text problem: its kind, optional severity, whether it counts as resolved, and the
 * comma-joined names of the source properties.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;

public class TextIssue
{
    public TextIssueValidationType Type { get; set; }
    public ComplianceSeverity? Severity { get; set; }
    public bool IsResolved { get; set; }
    public string SourcePropertiesName { get; set; } = string.Empty;
}
