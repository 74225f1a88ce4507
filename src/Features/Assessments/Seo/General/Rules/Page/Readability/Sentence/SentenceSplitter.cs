/*
 * Splits plain text into sentences and counts the words in each. The sentence regex splits at
 * whitespace that follows a period, exclamation mark or question mark, and at line breaks. It does
 * not split where the preceding text ends in a two-letter capitalised abbreviation, a dotted
 * initialism or a single digit followed by a period. Empty pieces are dropped.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Readability.Sentence;

internal class SentenceSplitter
{
    internal static IReadOnlyList<SentenceInfo> Split(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return [];
        }

        // The text is trimmed first so that leading or trailing whitespace cannot produce an empty
        // first or last piece; the inner pieces are trimmed again below.
        var splitSentences = _sentenceRegex.Split(text.Trim());
        var result = new List<SentenceInfo>(splitSentences.Length);

        foreach (var raw in splitSentences)
        {
            string trimmed = raw.Trim();
            if (trimmed.Length == 0)
                continue;

            // A word is a run of letters, digits, apostrophes and hyphens, so "don't" and
            // "well-known" each count once and numbers count too. Example: "It's 5 o'clock" gives
            // 3 words.
            int wordCount = _wordRegex.Matches(trimmed).Count;
            result.Add(new SentenceInfo(trimmed, wordCount));
        }

        return result;
    }

    private static readonly Regex _sentenceRegex = new Regex(
        @"(?<!\b[A-Z][a-z]\.)           # Mr. Dr. etc.
          (?<!\b\w\.\w\.)               # U.S.
          (?<!\b\d\.)                   # 3.
          \s*
          (?:
              (?<=[.!?])\s+             # punctuation-based sentence end
            | \r\n|\r|\n+                # line breaks
          )",
        RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

    // Word count: Unicode letters + numbers + internal apostrophes/hyphens
    private static readonly Regex _wordRegex = new Regex(
        @"\b[\p{L}\p{N}'-]+\b",
        RegexOptions.Compiled);
}

internal sealed class SentenceInfo
{
    public SentenceInfo(string text, int wordCount)
    {
        Text = text;
        WordCount = wordCount;
    }

    public string Text { get; }
    public int WordCount { get; }
}
