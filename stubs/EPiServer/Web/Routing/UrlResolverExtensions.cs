// Part of the CMS stand-in (EPiServer.*): short forms of the URL resolver's calls.
using EPiServer.Core;

namespace EPiServer.Web.Routing;

public static class UrlResolverExtensions
{
    public static string GetUrl(this IUrlResolver urlResolver, ContentReference contentLink, string language)
        => urlResolver.GetUrl(contentLink, language, null);

    /// <summary>The public URL of the content an internal or permanent URL leads to; an URL that leads to no content is returned as it is.</summary>
    public static string GetUrl(this IUrlResolver urlResolver, string url)
        => urlResolver.Route(new UrlBuilder(url)) is { } content ? urlResolver.GetUrl(content.ContentLink, null, null) : url;
}
