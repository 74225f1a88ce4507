// Part of the CMS stand-in (EPiServer.*): base class of the URL resolver.
using EPiServer.Core;

namespace EPiServer.Web.Routing;

public abstract class UrlResolver : IUrlResolver
{
    public virtual IContent Route(UrlBuilder urlBuilder) => Route(urlBuilder, ContextMode.Default);

    public abstract IContent Route(UrlBuilder urlBuilder, ContextMode contextMode);

    public abstract string GetUrl(ContentReference contentLink, string language, UrlResolverArguments urlResolverArguments);

    public abstract string GetPermanent(string url, bool throwOnInvalidUrl);
}
