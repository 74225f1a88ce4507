/*
 * Validates an untyped property value for one content issue type, and also exposes an integer
 * Priority.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public interface IIssueValidator
{
    int Priority { get; }

    ContentIssueType ContentIssueType { get; }

    IssueValidationResult Validate(object propertyValue);
}
