/*
 * Marks a FAQ value as Empty when it is null or a list with no items, and as Resolved otherwise,
 * so any non-list value counts as filled.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

internal class FaqIssueValidator : IFaqIssueValidator
{
    public int Priority => 100;
    public ContentIssueType ContentIssueType => ContentIssueType.Faq;

    public IssueValidationResult Validate(object? propertyValue)
        => propertyValue is null || propertyValue is System.Collections.IList { Count: 0 }
            ? new IssueValidationResult { Type = IssueValidationType.Empty }
            : new IssueValidationResult { Type = IssueValidationType.Resolved };
}
