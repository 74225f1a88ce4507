// Part of the CMS stand-in (EPiServer.*): short forms of the URL resolver's calls.
using EPiServer.Core;

namespace EPiServer.Web.Routing;

public static class UrlResolverExtensions
{
    public static string GetUrl(this IUrlResolver urlResolver, ContentReference contentLink, string language)
        => urlResolver.GetUrl(contentLink, language, null);
}
