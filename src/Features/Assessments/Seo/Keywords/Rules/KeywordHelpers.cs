/*
 * Tests whether every word of a keyword appears among a text's words. Each check ignores word
 * order and case, and optionally looks only at the first fraction of the content words. The string
 * and list overloads normalize and tokenize their input first, then delegate to the list-of-words
 * check. Empty keywords or empty content always give false.
 */
using System.Collections.Generic;
using System.Linq;
using Dorvatix.CMS.AiAssistant.Helpers;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules;

internal static class KeywordHelpers
{
    public static bool IsKeywordInContent(this IReadOnlyList<string> keywordWords, string content)
    {
        if (keywordWords.Count == 0 || string.IsNullOrWhiteSpace(content))
        {
            return false;
        }

        var contentWords = StringHelpers.Normalize(content).TokenizeWords();
        return IsKeywordInContent(keywordWords, contentWords);
    }

    public static bool IsKeywordInContent(this IReadOnlyList<string> keywordWords, IReadOnlyList<string> contentWords, double? percent = null)
    {
        var contentWordCount = contentWords.Count;
        var keywordWordCount = keywordWords.Count;
        
        if (contentWordCount == 0 || keywordWordCount == 0)
        {
            return false;
        }

        int checkCount;
        if (percent.HasValue)
        {
            var p = percent.Value;
            // percent is clamped to 0..1; for example, 0.5 over 3 words gives Ceiling(1.5) = 2
            // words checked, and 0 gives a count of 0, which returns false.
            p = p < 0 ? 0 : p > 1 ? 1 : p;
            checkCount = (int)System.Math.Ceiling(contentWordCount * p);
        }
        else
        {
            checkCount = contentWordCount;
        }

        if (checkCount <= 0)
        {
            return false;
        }

        // Ensure we don't exceed actual available words
        checkCount = System.Math.Min(checkCount, contentWordCount);

        // Membership is tested as a set, so ["red","shoes"] matches content "shoes in red", but
        // one word missing from the checked prefix makes the result false.
        var subsetSet = new HashSet<string>(contentWords.Take(checkCount), System.StringComparer.OrdinalIgnoreCase);
        
        foreach (var token in keywordWords)
        {
            if (!subsetSet.Contains(token)) return false;
        }
        return true;
    }

    public static bool IsKeywordInContentList(this IReadOnlyList<string> keywordWords, IReadOnlyList<string> contentList)
    {
        // Returns true on the first list element that contains all keyword words.
        if (contentList.Count == 0)
        {
            return false;
        }

        // Check if any element in the list matches
        foreach (var content in contentList)
        {
            var contentWords = StringHelpers.Normalize(content).TokenizeWords();
            if (IsKeywordInContent(keywordWords, contentWords))
            {
                return true;
            }
        }

        return false;
    }
}
