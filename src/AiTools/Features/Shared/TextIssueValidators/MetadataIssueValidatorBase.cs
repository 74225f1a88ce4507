/*
 * Shared check for text metadata: null, whitespace or non-string values are Empty, and otherwise
 * the length is matched against the subclass's criteria. Optimal (correct) and Moderate (warning)
 * lengths count as Resolved. Any other severity, or no matching criterion, gives InvalidLength with that severity.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

internal abstract class MetadataIssueValidatorBase : IIssueValidator
{
    public abstract int Priority { get; }
    public abstract ContentIssueType ContentIssueType { get; }
    protected abstract IEnumerable<LengthCriterion> LengthCriteria { get; set; }

    public virtual IssueValidationResult Validate(object? propertyValue)
    {
        var stringValue = propertyValue as string;
        if (string.IsNullOrWhiteSpace(stringValue))
        {
            return new IssueValidationResult { Type = IssueValidationType.Empty };
        }
        
        var severity = GetSeverity(stringValue.Length);
        return severity is ComplianceSeverity.Optimal or ComplianceSeverity.Moderate
            ? new IssueValidationResult { Type = IssueValidationType.Resolved, Severity = severity }
            : new IssueValidationResult { Type = IssueValidationType.InvalidLength, Severity = severity };
    }
    
    private ComplianceSeverity? GetSeverity(int length)
    {
        // The first criterion in sequence order whose bounds hold wins; a null Min or Max leaves
        // that side open, and both bounds are inclusive. For example, Min 50 and Max 60 match
        // lengths 50 through 60.
        var criterion = LengthCriteria.FirstOrDefault(x =>
            (x.Min == null || x.Min <= length) &&
            (x.Max == null || length <= x.Max));
        return (ComplianceSeverity?)criterion?.Severity;
    }
}
