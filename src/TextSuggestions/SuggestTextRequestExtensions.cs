/*
 * Derives two flags from a request's own fields, with no lookups and no state.
 */
namespace Dorvatix.CMS.AiAssistant.TextSuggestions;

public static class SuggestTextRequestExtensions
{
    public static bool IsCustomPrompt(this SuggestTextRequest request)
    {
        // Null Text yields false; "#shorter please" yields true.
        return request.Text?.StartsWith("#") ?? false;
    }

    public static bool SupportPageContentAsSource(this SuggestTextRequest request)
    {
        // Matching is exact and case-sensitive, so "meta title" gives false.
        return request.Instruction switch
        {
            "Meta Title" => true,
            "Meta Description" => true,
            _ => false
        };
    }
}
