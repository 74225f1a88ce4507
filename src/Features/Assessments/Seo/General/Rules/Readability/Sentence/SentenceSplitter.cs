/*
 * Splits plain text into trimmed sentences and counts the words in each. A sentence ends at
 * whitespace after ".", "!" or "?", or at any line break. No split is made after a capitalized
 * two-letter abbreviation, dotted initials or a single digit followed by a period. For example,
 * "Dr. Lee left. He ran." gives "Dr. Lee left." and "He ran.".
 */
using System.Text.RegularExpressions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Readability.Sentence;

internal class SentenceSplitter
{
    /// <summary>
    /// The lookbehinds test the position where the separator starts. Separators contain no capture
    /// groups, so Split drops them and does not return them as parts.
    /// </summary>
    private static readonly Regex _sentenceRegex = new Regex(
        @"(?<!\b[A-Z][a-z]\.)           # Mr. Dr. etc.
          (?<!\b\w\.\w\.)               # U.S.
          (?<!\b\d\.)                   # 3.
          \s*
          (?:
              (?<=[.!?])\s+             # punctuation-based sentence end
            | \r\n|\r|\n+                # line breaks
          )",
        RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace
    );

    // Word definition: letters, numbers, apostrophes, hyphens
    private static readonly Regex _wordRegex = new Regex(@"\b[\p{L}\p{N}'-]+\b", RegexOptions.Compiled);

    /// <summary>
    /// Counts words with hyphens and apostrophes kept inside a word, so "don't" and "well-known"
    /// each count once, while "3.5" counts as two.
    /// </summary>
    internal static IReadOnlyList<SentenceInfo> Split(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return Array.Empty<SentenceInfo>();
        }

        // Trimming first avoids empty parts at either end, and any empty pieces that remain
        // between separators are skipped below.
        var parts = _sentenceRegex.Split(text.Trim());
        var list = new List<SentenceInfo>(parts.Length);

        foreach (var raw in parts)
        {
            var sentence = raw.Trim();
            if (sentence.Length == 0)
            {
                continue;
            }

            var wordCount = _wordRegex.Matches(sentence).Count;
            list.Add(new SentenceInfo(sentence, wordCount));
        }

        return list;
    }
}

/// <summary>
/// An immutable pair of a sentence's trimmed text and its word count.
/// </summary>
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
