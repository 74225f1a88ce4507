/*
 * Standalone string helpers that strip markup, tidy line breaks, spaces and dots, split words,
 * fold case and accents, mask values and prefix errors. No method keeps state beyond the fixed
 * prefix and the compiled tag pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Dorvatix.CMS.AiAssistant.Helpers
{
    internal static class StringHelpers
    {
        private const string _errorPrefix = "error: ";

        /// <summary>
        /// The lazy quantifier stops at the first '&gt;', so "a &lt;b&gt;x&lt;/b&gt;" becomes "a
        /// x"; because '.' skips newlines, a tag that spans a line break is not matched.
        /// </summary>
        private static readonly Regex _tagRegex = new("<.*?>", RegexOptions.Compiled);

        public static string RemoveHtmlTags(string html)
        {
            return _tagRegex.Replace(html, string.Empty);
        }

        public static string RemoveCdata(string input)
        {
            // The whole CDATA block is removed, its text included; a block whose text holds a ']'
            // does not match and stays.
            return Regex.Replace(input, @"\<\!\[CDATA\[(?<text>[^\]]*)\]\]\>", string.Empty);
        }

        public static string RemoveCrLf(string input)
        {
            // Runs of two or more break characters become one dot, so "a\n\nb" becomes "a.b"; a
            // lone "\n" is kept, but "\r\n" counts as two characters and also becomes a dot.
            return Regex.Replace(input, @"[\r\n]{2,}|[\r]{2,}|[\n]{2,}", ".");
        }

        public static string RemoveRedundantSpaces(string input)
        {
            return Regex.Replace(input, "[ ]{2,}", " ");
        }

        public static string RemoveRedundantDots(string input)
        {
            return Regex.Replace(input, @"\.{2,}", ".");
        }

        public static string Trim(string text, params char[] trimChars)
        {
            // Called with no trim characters, params passes an empty array rather than null, so
            // all whitespace is trimmed; the newline-and-space set is used only for an explicit
            // null.
            return trimChars != null ? text.Trim(trimChars) : text.Trim('\n', ' ');
        }

        public static List<string> TokenizeWords(this string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new List<string>();
            }

            var buffer = new StringBuilder(text.Length);
            foreach (var ch in text)
            {
                // Every character that is not a letter or digit becomes a separator, so "don't
                // stop!" gives "don", "t" and "stop".
                buffer.Append(char.IsLetterOrDigit(ch) ? ch : ' ');
            }

            return buffer
                .ToString()
                .Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .ToList();
        }

        public static int CountWords(string text)
        {
            return TokenizeWords(text).Count;
        }

        public static string Normalize(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            // FormKC folds compatibility forms such as the "ﬁ" ligature into "fi". Lowering and
            // FormD then split accented letters into a base letter plus combining marks, which the
            // loop drops, so "Ćafé" becomes "cafe".
            var formD = input.Normalize(NormalizationForm.FormKC)
                             .ToLowerInvariant()
                             .Normalize(NormalizationForm.FormD);

            var sb = new StringBuilder(formD.Length);
            foreach (var ch in formD)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string ToCamelCase(this string str)
        {
            if (string.IsNullOrEmpty(str) || !char.IsUpper(str[0]))
            {
                return str;
            }

            var charArray = str.ToCharArray();

            charArray[0] = char.ToLower(charArray[0]);

            return new string(charArray);
        }

        public static string HideCharacters(string input, int firstPartVisibleLength, int lastPartVisibleLength)
        {
            // Lengths out of range return the input unmasked; "abcdef" with 2 and 2 gives
            // "ab...ef", and the three dots stand in for a hidden middle of any length.
            if (firstPartVisibleLength < 0 || firstPartVisibleLength + lastPartVisibleLength > input.Length)
            {
                return input;
            }

            return $"{input[..firstPartVisibleLength]}...{input[^lastPartVisibleLength..]}";
        }

        internal static string AddErrorPrefixIfNotExists(string str)
        {
            // The check ignores case, so "Error: timeout" is returned as it is rather than getting
            // a second prefix.
            return !str.StartsWith(_errorPrefix, StringComparison.OrdinalIgnoreCase) ? $"{_errorPrefix}{str}" : str;
        }
    }
}
