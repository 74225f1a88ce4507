/*
 * Treats text that begins with "#" as a custom prompt; null text never counts as one.
 */
namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public static class SuggestTextRequestExtensions
{
    public static bool IsCustomPrompt(this SuggestTextRequest request)
    {
        return request.Text?.StartsWith("#") ?? false;
    }
}
