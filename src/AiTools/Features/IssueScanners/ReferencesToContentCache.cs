/*
 * Memoizes the content references returned by a supplied loader, calling it once per content item
 * whatever the version.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal sealed class ReferencesToContentCache(
    Func<ContentReference, IEnumerable<ReferenceInformation>> load)
{
    private readonly Dictionary<ContentReference, IReadOnlyList<ReferenceInformation>> _references = new(ContentReferenceComparer.IgnoreVersion);

    public IReadOnlyList<ReferenceInformation> Get(ContentReference contentLink)
    {
        // The lookup ignores versions and the entry is stored without one, so versions 5 and 6 of
        // one item share a single load. If the loader throws, nothing is cached.
        if (!_references.TryGetValue(contentLink, out var references))
        {
            references = [.. load(contentLink)];
            _references.Add(contentLink.ToReferenceWithoutVersion(), references);
        }

        return references;
    }
}
