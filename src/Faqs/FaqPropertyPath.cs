/*
 * Find lets callers address a FAQ property that sits inside nested blocks and learn which content
 * item must be saved to change it. The caller-supplied delegate turns a property value, plus an
 * optional index, into the next content data to descend into.
 */
using EPiServer;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Dorvatix.CMS.AiAssistant.Faqs;

// Resolves a dotted property path, with optional [index] segments, against a content item.
// <see cref="Find"/> walks segment-by-segment and returns the content that owns the final
// property together with the path relative to that owner.
internal static class FaqPropertyPath
{
    public static FaqPropertyLocation? Find(
        IContent root,
        string path,
        Func<object, int?, IContentData?> getNestedContent)
    {
        // A null, empty or whitespace-only path finds nothing.
        if (string.IsNullOrWhiteSpace(path))
        {
            return null;
        }

        // Empty segments are dropped, so "A..B" behaves like "A.B". A path made only of dots
        // leaves no segments, skips the loop and ends at the final return null.
        string[] segments = path.Split('.', StringSplitOptions.RemoveEmptyEntries);
        IContentData currentData = root;
        IContent owner = root;
        List<string> ownerPathSegments = [];

        for (int i = 0; i < segments.Length; i++)
        {
            // Parse the segment name out and a possible index in brackets
            if (!TryParseSegment(segments[i], out string segmentName, out int? index))
            {
                return null;
            }

            // Each segment must match both a public CLR property and a CMS property of the same
            // name, ignoring case. If either is missing, the lookup fails.
            PropertyInfo? propertyInfo = currentData.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(x => x.Name.Equals(segmentName, StringComparison.OrdinalIgnoreCase));

            PropertyData? propertyData = currentData.Property
                .FirstOrDefault(x => x.Name.Equals(segmentName, StringComparison.OrdinalIgnoreCase));

            if (propertyInfo is null || propertyData is null)
            {
                return null;
            }

            // The CLR property's own casing is stored, so a path given as "faq[0]" is reported as
            // "Faq[0]".
            ownerPathSegments.Add(index.HasValue ? $"{propertyInfo.Name}[{index}]" : propertyInfo.Name);

            // On the last segment the delegate is never called. An index given here is only
            // carried into the returned path.
            if (i == segments.Length - 1)
            {
                return new FaqPropertyLocation(
                    owner,
                    string.Join('.', ownerPathSegments),
                    propertyInfo,
                    propertyData);
            }

            // The delegate decides what the index means for the value, for example picking an item
            // out of a list.
            IContentData? nestedContent = getNestedContent.Invoke(propertyData.Value!, index);

            if (nestedContent is null)
            {
                return null;
            }

            // Reaching a standalone content item moves ownership to it and restarts the relative
            // path. Inline block data keeps the current owner, so segments accumulate, as in
            // "OuterBlock.Faq[0]".
            if (nestedContent is IContent nestedIContent)
            {
                owner = nestedIContent;
                ownerPathSegments.Clear();
            }

            currentData = nestedContent;
        }

        return null;
    }

    private static bool TryParseSegment(
        string segment,
        out string name,
        out int? index)
    {
        name = segment;
        index = null;

        // Example: "Faq[2]" gives name "Faq" and index 2. "Faq[x]" makes the whole lookup fail.
        int indexOf = segment.IndexOf('[');

        if (indexOf < 0)
        {
            return true;
        }

        name = segment[0..indexOf];

        // TrimEnd only strips trailing brackets, so an unclosed "Faq[2" still parses as index 2.
        if (!int.TryParse(segment[(indexOf + 1)..].TrimEnd(']'), out int parsedIndex))
        {
            return false;
        }

        index = parsedIndex;

        return true;
    }
}

/// <summary>
/// Owner is the root or the innermost standalone content item on the path. PropertyInfo and
/// PropertyData belong to the final segment.
/// </summary>
internal sealed record FaqPropertyLocation(
    IContent Owner,
    string Path, // owner-relative path with indexes, e.g. "OuterBlock.Faq[0]"
    PropertyInfo PropertyInfo,
    PropertyData PropertyData);
