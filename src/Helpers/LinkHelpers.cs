/*
 * Decides whether a canonical link href points at the same page as a given URL.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Helpers;

public static class LinkHelpers
{
    /// <summary>
    /// Throws if pageUrl is not an absolute URI.
    /// </summary>
    public static bool IsCanonicalMatch(string pageUrl, string canonicalHref)
    {
        return IsCanonicalMatch(new Uri(pageUrl), canonicalHref);
    }
    /// <summary>
    /// Port, query and fragment are ignored, so a page at /blog/?p=1 and a canonical of /blog
    /// match.
    /// </summary>
    public static bool IsCanonicalMatch(Uri pageUri, string canonicalHref)
    {
        // Always resolve to absolute to safely support relative canonical hrefs (e.g. "/home" or "../about")
        var canonicalUri = new Uri(pageUri, canonicalHref);

        // Compare scheme + host (case-insensitive) + normalized path (ignore trailing slash)
        return pageUri.Scheme == canonicalUri.Scheme
               && pageUri.Host.Equals(canonicalUri.Host, StringComparison.OrdinalIgnoreCase)
               && pageUri.AbsolutePath.TrimEnd('/') == canonicalUri.AbsolutePath.TrimEnd('/');
    }
}
