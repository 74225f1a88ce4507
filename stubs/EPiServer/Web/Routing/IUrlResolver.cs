// Part of the CMS stand-in (EPiServer.*): turns content into URLs and URLs into content.
using EPiServer.Core;

namespace EPiServer.Web.Routing;

public interface IUrlResolver
{
    IContent Route(UrlBuilder urlBuilder);

    IContent Route(UrlBuilder urlBuilder, ContextMode contextMode);

    string GetUrl(ContentReference contentLink, string language, UrlResolverArguments urlResolverArguments);

    /// <summary>The permanent link (~/link/{guid}.aspx) of the content a friendly URL leads to.</summary>
    string GetPermanent(string url, bool throwOnInvalidUrl);
}
