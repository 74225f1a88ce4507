// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;
namespace EPiServer.Core.Internal;

/// <summary>Lists the content of a content type from the content store.</summary>
public class DefaultContentProviderDatabase
{
    private readonly IContentLoader _loader;

    public DefaultContentProviderDatabase(IContentLoader loader) => _loader = loader;

    public virtual IList<ContentUsage> ListContentOfContentType(ContentType contentType, bool includeDeleted)
        => ContentUsageLister.List(_loader, contentType);
}
