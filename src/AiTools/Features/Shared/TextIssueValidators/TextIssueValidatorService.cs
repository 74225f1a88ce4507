/*
 * Picks a validator for an issue type and runs it on the text, returning null when no validator
 * handles that type.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

internal class TextIssueValidatorService : ITextIssueValidatorService
{
    private readonly IEnumerable<ITextIssueValidator> _validators;

    public TextIssueValidatorService(IEnumerable<ITextIssueValidator> checkers)
    {
        _validators = checkers;
    }

    public TextIssueValidationResult Validate(ContentIssueType contentIssueType, string content)
    {
        // Lowest Priority wins among validators of the same type; OrderBy is stable, so ties keep
        // registration order.
        return _validators
            .OrderBy(x => x.Priority)
            .FirstOrDefault(x => x.ContentIssueType == contentIssueType)?.Validate(content);
    }
}
