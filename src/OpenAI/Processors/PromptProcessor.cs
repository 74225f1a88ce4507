/*
 * Builds the prompt string sent for a request.
 */
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Processors;

public class PromptProcessor : IPromptProcessor
{
    public string Process(AiToolsSuggestTextRequest requestModel)
    {
        // Yields "prompt:`content"; a null Content leaves nothing after the backtick.
        if (requestModel.AiServiceType == AiServiceType.TextGeneration)
            return $"{requestModel.Text}:`{requestModel.Content}";

        return requestModel.Text;
    }
}
