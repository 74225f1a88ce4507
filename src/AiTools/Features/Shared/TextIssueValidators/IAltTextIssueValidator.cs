/*
 * The alt text validator, injected by its own type where only alt text is checked.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public interface IAltTextIssueValidator : IIssueValidator
{
}
