// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;

namespace EPiServer.Core;

/// <summary>A source of content; the stand-in has one, the default (in-memory) provider.</summary>
public abstract class ContentProvider
{
    public virtual bool IsDefaultProvider => true;

    public abstract IList<ContentUsage> ListContentOfContentType(ContentType contentType);
}
