// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public class ContentProviderMap(IEnumerable<ContentProvider> providers)
{
    public void Iterate(Action<ContentProvider> action)
    {
        foreach (var provider in providers) action(provider);
    }
}
