/*
 * Validates a property value for a given content issue type and returns an IssueValidationResult.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public interface IIssueValidatorService
{
    IssueValidationResult Validate(ContentIssueType contentIssueType, object propertyValue);
}
