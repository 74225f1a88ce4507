/*
 * Counts non-overlapping matches of a target string, ignoring case by default. The search resumes
 * after each match, so "aa" occurs twice in "aaaa", not three times; null or empty input gives
 * zero.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextHelpers;

internal static class TextHelper
{
    public static int CountTextOccurrences(this string? content, string target, StringComparison stringComparison = StringComparison.OrdinalIgnoreCase)
    {
        if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(target))
        {
            return 0;
        }

        int count = 0;
        int startIndex = 0;

        while ((startIndex = content.IndexOf(target, startIndex, stringComparison)) != -1)
        {
            count++;
            startIndex += target.Length;
        }

        return count;
    }
}
