// Part of the CMS stand-in (EPiServer.* is not served here): the content providers (only the default one).
using EPiServer.Core;

namespace EPiServer.StandIn;

public class ContentProviderManager(DefaultContentProvider defaultProvider) : IContentProviderManager
{
    public ContentProviderMap ProviderMap { get; } = new([defaultProvider]);
}
