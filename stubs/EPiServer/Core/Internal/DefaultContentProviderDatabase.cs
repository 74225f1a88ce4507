// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;

namespace EPiServer.Core.Internal;

/// <summary>Lists where content of a type is used, from the in-memory content store.</summary>
public class DefaultContentProviderDatabase(IContentProviderManager providerManager)
{
    public virtual IList<ContentUsage> ListContentOfContentType(ContentType contentType, bool includeDeleted)
    {
        var usages = new List<ContentUsage>();
        providerManager.ProviderMap.Iterate(p => usages.AddRange(p.ListContentOfContentType(contentType)));
        return usages;
    }
}
