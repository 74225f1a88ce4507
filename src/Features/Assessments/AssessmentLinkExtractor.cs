/*
 * Pulls anchor links out of HTML nodes and resolves each href against the page URL. It drops
 * fragments and non-navigational schemes, then sorts the links into internal and external by host.
 * The multi-root overload runs the single-root one per node and merges the results, keeping the
 * first link seen for each absolute URI.
 */
using HtmlAgilityPack;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments;

internal static class AssessmentLinkExtractor
{
    /// <summary>
    /// A null collection yields empty lists; null nodes inside it fall through to the single-root
    /// overload, which returns empty lists for them.
    /// </summary>
    public static AssessmentLinks Extract(IEnumerable<HtmlNode?>? rootNodes, string? pageUrl)
    {
        if (rootNodes == null)
        {
            return new AssessmentLinks([], []);
        }

        // Keys compare case-insensitively, so links from different roots differing only in letter
        // case collapse into one, and TryAdd keeps the earlier root's entry.
        Dictionary<string, AssessmentLink> internalByUri = new(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, AssessmentLink> externalByUri = new(StringComparer.OrdinalIgnoreCase);

        foreach (HtmlNode? rootNode in rootNodes)
        {
            AssessmentLinks links = Extract(rootNode, pageUrl);

            foreach (AssessmentLink internalLink in links.InternalLinks)
            {
                internalByUri.TryAdd(internalLink.Uri.AbsoluteUri, internalLink);
            }

            foreach (AssessmentLink externalLink in links.ExternalLinks)
            {
                externalByUri.TryAdd(externalLink.Uri.AbsoluteUri, externalLink);
            }
        }

        return new AssessmentLinks([.. internalByUri.Values], [.. externalByUri.Values]);
    }
    
    public static AssessmentLinks Extract(
        HtmlNode? rootNode,
        string? pageUrl)
    {
        // Without an absolute page URL, relative hrefs cannot be resolved or classified, so
        // nothing is returned.
        if (rootNode is null || !Uri.TryCreate(pageUrl, UriKind.Absolute, out Uri? pageUri))
        {
            return new AssessmentLinks([], []);
        }

        HashSet<string> seenUris = new(StringComparer.OrdinalIgnoreCase);

        HtmlNodeCollection? anchors = rootNode.SelectNodes(".//a[@href]");

        if (anchors == null)
        {
            return new AssessmentLinks([], []);
        }

        List<AssessmentLink> internalLinks = [];
        List<AssessmentLink> externalLinks = [];

        foreach (HtmlNode anchor in anchors)
        {
            // DeEntitize decodes markup entities before resolving, so "a?x=1&amp;y=2" becomes
            // "a?x=1&y=2".
            string href = HtmlEntity.DeEntitize(anchor.GetAttributeValue("href", null) ?? string.Empty);

            if (string.IsNullOrWhiteSpace(href) || IsNonNavigationalHref(href))
            {
                continue;
            }

            if (!TryResolveUri(pageUri, href, out Uri? resolvedUri))
            {
                continue;
            }

            LinkType linkType = IsInternal(resolvedUri!, pageUri) ? LinkType.Internal : LinkType.External;

            if (!seenUris.Add(resolvedUri!.AbsoluteUri))
            {
                continue;
            }

            AssessmentLink item = new(resolvedUri!, linkType);

            if (linkType == LinkType.Internal)
            {
                internalLinks.Add(item);
                continue;
            }

            externalLinks.Add(item);
        }

        return new AssessmentLinks(internalLinks, externalLinks);
    }

    private static bool IsNonNavigationalHref(string href)
    {
        return href.StartsWith("data:", StringComparison.OrdinalIgnoreCase)
               || href.StartsWith("blob:", StringComparison.OrdinalIgnoreCase)
               || href.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase)
               || href.StartsWith("tel:", StringComparison.OrdinalIgnoreCase)
               || href.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase)
               || href.StartsWith("#");
    }

    private static bool TryResolveUri(Uri pageUri, string href, out Uri? resolved)
    {
        resolved = null;
        if (!Uri.TryCreate(pageUri, href, out Uri? candidate))
        {
            return false;
        }

        // Clearing the fragment makes "page#a" and "page#b" the same link.
        UriBuilder builder = new(candidate)
        {
            Fragment = string.Empty
        };

        resolved = builder.Uri;
        return true;
    }

    private static bool IsInternal(Uri? linkUri, Uri? pageUri)
    {
        return string.Equals(linkUri?.Host, pageUri?.Host, StringComparison.OrdinalIgnoreCase);
    }
}
