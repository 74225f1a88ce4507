/*
 * Turns an incoming AiRequestModel into a PromptContext.
 */
namespace Dorvatix.CMS.AiAssistant.Prompts;

public interface IPromptContextBuilder
{
    PromptContext BuildPromptContext(AiRequestModel aiRequest);
}
