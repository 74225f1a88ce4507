/*
 * Contract that turns a SuggestTextRequest into an AI request or prompt text.
 */
namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public interface ITextSuggestionModelBuilder
{
    Task<AiSuggestTextRequest> BuildAsync(SuggestTextRequest request);
    string BuildPromptText(SuggestTextRequest request);
}
