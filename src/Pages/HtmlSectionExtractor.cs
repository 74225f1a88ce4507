/*
 * Splits the visible text under a body node into sections. Each section starts at a heading and
 * gathers the text of the paragraph-like elements that follow it. Extract walks all descendants in
 * document order and keeps those that pass IsRelevantNode. A local Flush turns the buffered text
 * into an HtmlSection each time a new heading appears, and once more at the end. A running word
 * counter records where each section begins within the whole page text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dorvatix.CMS.AiAssistant.Helpers;
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Pages
{
    public class HtmlSectionExtractor : IHtmlSectionExtractor
    {
        /// <summary>
        /// Elements that are neither headings nor listed text tags count as content only if their
        /// trimmed text has at least this many characters and contains sentence punctuation.
        /// </summary>
        private const int _minimumSentenceLength = 40;

        public IReadOnlyList<HtmlSection> Extract(HtmlNode bodyNode)
        {
            if (bodyNode is null)
            {
                return Array.Empty<HtmlSection>();
            }

            var sections = new List<HtmlSection>();
            var buffer = new StringBuilder();
            var heading = string.Empty;
            var headingLevel = 0;
            // currentWordIndex counts every word appended so far across all sections.
            // sectionStartWordIndex snapshots it at each heading, so if 120 words come before an
            // h2, that section starts at 120.
            var currentWordIndex = 0;
            var sectionStartWordIndex = 0;

            void Flush()
            {
                // An empty buffer means no text arrived since the last heading, so no section is
                // added. When two headings are adjacent, the first heading is overwritten by the
                // second.
                if (buffer.Length == 0)
                {
                    return;
                }

                // Trim drops the single leading space that each append adds in front of the first
                // node's text.
                var text = buffer.ToString().Trim();
                var wordCount = StringHelpers.CountWords(text);

                sections.Add(new HtmlSection
                {
                    Text = text,
                    WordCount = wordCount,
                    StartWordIndex = sectionStartWordIndex,
                    Heading = string.IsNullOrEmpty(heading) ? null : heading,
                    HeadingLevel = headingLevel,
                });

                buffer.Clear();
                ResetContext();
            }

            void ResetContext()
            {
                heading = string.Empty;
                headingLevel = 0;
            }

            var relevantNodes = bodyNode.Descendants().Where(x => IsRelevantNode(x));
            foreach (HtmlNode node in relevantNodes)
            {
                if (IsHeading(node))
                {
                    Flush();
                    heading = StringHelpers.Normalize(node.InnerText);
                    headingLevel = GetHeadingLevel(node);
                    // The start index is taken before any of this section's own words are counted.
                    sectionStartWordIndex = currentWordIndex;
                    continue;
                }

                var normalizedText = StringHelpers.Normalize(node.InnerText);
                if (string.IsNullOrWhiteSpace(normalizedText))
                {
                    continue;
                }

                buffer.Append(' ');
                buffer.Append(normalizedText);
                currentWordIndex += StringHelpers.CountWords(normalizedText);
            }

            Flush();

            return sections;
        }

        /// <summary>
        /// Matches any two-character element name that starts with 'h' followed by a digit.
        /// GetHeadingLevel returns 0 for those whose second character is not a digit.
        /// </summary>
        private static bool IsHeading(HtmlNode node) =>
            node.Name.Length == 2 && node.Name.StartsWith("h") && char.IsDigit(node.Name[1])
            ;

        private static int GetHeadingLevel(HtmlNode node)
        {
            if (node.Name is not { Length: >= 2 })
            {
                return 0;
            }

            // For example, "h3" yields 3; a non-numeric suffix falls back to 0.
            return int.TryParse(node.Name[1..], out var level) ? level : 0;
        }

        private static bool IsRelevantNode(HtmlNode node, bool onItsOwn = false)
        {
            if (node.NodeType != HtmlNodeType.Element)
            {
                return false;
            }

            var nodeName = node.Name.ToLowerInvariant();

            if (IsHeading(node))
            {
                return true;
            }

            // Structural text-bearing elements: always capture regardless of length.
            if (nodeName is "p" or "li" or "dd" or "dt" or "blockquote" or "figcaption" or "pre")
            {
                return true;
            }

            // Fallback: other elements with sentence-level content (>= _minimumSentenceLength chars).
            var text = node.InnerText.Trim();
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }

            // An element such as a div qualifies when its full InnerText, including all
            // descendants, has at least 40 characters and contains a period, question mark or
            // exclamation mark, and none of its descendants qualifies on its own.
            return text.Length >= _minimumSentenceLength && HasSentenceStructure(text)
                && (onItsOwn || !node.Descendants().Any(x => IsRelevantNode(x, true)));
        }

        private static bool HasSentenceStructure(string text) =>
            text.Contains('.') || text.Contains('?') || text.Contains('!')
            ;
    }
}
