/*
 * Contract for turning a suggestion request into a prompt string.
 */
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Processors;

public interface IPromptProcessor
{
    string Process(AiToolsSuggestTextRequest requestModel);
}
