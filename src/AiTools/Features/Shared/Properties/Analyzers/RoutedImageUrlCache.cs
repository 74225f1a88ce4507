/*
 * Memoizes a caller-supplied routing function per exact URL string for the lifetime of one
 * instance.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers
{
    /// <summary>
    /// Caches resolved media <see cref="ContentReference"/> per URL within a single page analysis,
    /// avoiding repeated route lookups when the same image appears multiple times (e.g. logo in header and footer).
    /// </summary>
    internal sealed class RoutedImageUrlCache
    {
        private readonly Dictionary<string, ContentReference> _contentLinks = new(StringComparer.Ordinal);

        public ContentReference? GetOrRoute(string url, Func<string, ContentReference?> route)
        {
            // A null routing result is stored too, so a URL that fails to route is not routed
            // again. Keys compare ordinally, so URLs that differ only in letter case are routed
            // separately.
            if (!_contentLinks.TryGetValue(url, out var contentReference))
            {
                contentReference = route(url);
                _contentLinks.Add(url, contentReference);
            }

            return contentReference;
        }
    }
}
