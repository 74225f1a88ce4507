/*
 * Marks an alt text as Empty when the value is not a string or is null, empty or whitespace, and
 * as Resolved otherwise; length is never checked.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

internal class AltTextIssueValidator : IAltTextIssueValidator
{
    public int Priority => 100;
    public ContentIssueType ContentIssueType => ContentIssueType.AltText;

    public IssueValidationResult Validate(object? propertyValue)
        => string.IsNullOrWhiteSpace(propertyValue as string)
            ? new IssueValidationResult { Type = IssueValidationType.Empty }
            : new IssueValidationResult { Type = IssueValidationType.Resolved };
}
