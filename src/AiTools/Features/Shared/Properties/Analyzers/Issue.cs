/*
 * Carries one analyzer finding for a target property: the validation outcome, the comma-joined
 * source property names, an optional severity and a resolved flag.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers
{
    public class Issue
    {
        public IssueValidationType Type { get; set; }
        public string SourcePropertiesName { get; set; } = string.Empty;
        public ComplianceSeverity? Severity { get; set; } = null;
        public bool IsResolved { get; set; } = false;
    }
}
