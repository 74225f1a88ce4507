/*
 * The meta title issue validator, injected by its own type by the matching property issue analyzer.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;

public interface IMetaTitleIssueValidator : IIssueValidator
{
}
