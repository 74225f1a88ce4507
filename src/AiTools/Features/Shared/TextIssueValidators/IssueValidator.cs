/*
 * Holds the result type that all validators share, and a service that sends a value to a single
 * validator chosen by issue type.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public class IssueValidationResult
{
    public IssueValidationType Type { get; set; }

    /// <summary>
    /// Length compliance severity, set by length-based validators.
    /// </summary>
    public ComplianceSeverity? Severity { get; set; }
}

internal class IssueValidatorService : IIssueValidatorService
{
    private readonly IEnumerable<IIssueValidator> _checkers;

    public IssueValidatorService(IEnumerable<IIssueValidator> checkers)
    {
        _checkers = checkers;
    }

    public IssueValidationResult Validate(ContentIssueType contentIssueType, object? propertyValue)
    {
        // Among the validators for the requested type, the lowest Priority wins; on a tie, the one
        // supplied first is used.
        return _checkers
                .OrderBy(x => x.Priority)
                .FirstOrDefault(x => x.ContentIssueType == contentIssueType)
                ?.Validate(propertyValue);
    }
}
