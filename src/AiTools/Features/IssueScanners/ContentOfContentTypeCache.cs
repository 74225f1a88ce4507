/*
 * Caches a per-type lookup for the life of one instance. Get checks a dictionary keyed by the
 * content type ID, and on a miss it calls the injected lister function once and stores the result.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

/// <summary>
/// Caches the list of content of each content type, so that a content type that several issue checks use is only looked up once per scan.
/// </summary>
internal sealed class ContentOfContentTypeCache
{
    private readonly Dictionary<int, IReadOnlyList<ContentReference>> _content;
    private readonly Func<ContentType, IReadOnlyList<ContentReference>> _contentOfContentTypeLister;

    public ContentOfContentTypeCache(Func<ContentType, IReadOnlyList<ContentReference>> contentOfContentTypeLister)
    {
        _contentOfContentTypeLister = contentOfContentTypeLister;
        _content = new Dictionary<int, IReadOnlyList<ContentReference>>();
    }

    public IReadOnlyList<ContentReference> Get(ContentType contentType)
    {
        // Keyed by ID, so two ContentType objects with the same ID share one entry. An empty list
        // is cached too, so a type with no content is not looked up again.
        if (!_content.TryGetValue(contentType.ID, out IReadOnlyList<ContentReference> content))
        {
            content = _contentOfContentTypeLister(contentType);
            _content.Add(contentType.ID, content);
        }

        return content;
    }
}
