/*
 * Contract for a text check bound to one issue type; the service picks the lowest Priority first.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public interface ITextIssueValidator
{
    int Priority { get; }
    ContentIssueType ContentIssueType { get; }

    TextIssueValidationResult Validate(string content);
}
