/*
 * Runs the preferred text check for an issue type on the given content.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public interface ITextIssueValidatorService
{
    TextIssueValidationResult Validate(ContentIssueType contentIssueType, string content);
}
