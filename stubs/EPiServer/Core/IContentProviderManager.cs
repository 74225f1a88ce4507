// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAbstraction;
namespace EPiServer.Core;

public interface IContentProviderManager
{
    ContentProviderMap ProviderMap { get; }
}

public class ContentProviderMap
{
    private readonly List<ContentProvider> _providers;

    public ContentProviderMap(IEnumerable<ContentProvider> providers) => _providers = providers.ToList();

    public void Iterate(Action<ContentProvider> action) => _providers.ForEach(action);
}

public abstract class ContentProvider
{
    public virtual string ProviderKey { get; set; } = "default";
    public virtual bool IsDefaultProvider => ProviderKey == "default";
    public abstract IList<ContentUsage> ListContentOfContentType(ContentType contentType);
}
