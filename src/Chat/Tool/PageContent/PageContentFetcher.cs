/*
 * Builds public and preview URLs for a page through the CMS URL resolver, and fetches a page's
 * HTML over HTTP. A preview fetch carries the editor's cookies, but only to the origin they came
 * from, so the preview renders with the editor's rights.
 */
using System.Net;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using EPiServer.Core;
using EPiServer.Web;
using EPiServer.Web.Routing;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageContent;

internal sealed class PageContentFetcher(IUrlResolver urlResolver, IHttpClientFactory httpClientFactory) : IPageContentFetcher
{
    public string GetPublicUrl(ContentReference contentReference, string language, UnifiedApplication unifiedApplication = null)
    {
        var url = urlResolver.GetUrl(contentReference, language, new UrlResolverArguments { ForceAbsolute = true });
        return MakeAbsolute(url, unifiedApplication?.Url);
    }

    public string GetPreviewUrl(ContentReference contentReference, string language)
        => urlResolver.GetUrl(contentReference, language, new UrlResolverArguments { ContextMode = ContextMode.Edit, ForceAbsolute = true });

    public async Task<(HttpStatusCode StatusCode, string Html)> GetPageTextAsync(string url, bool isPreview, string cookieHeader = null, Uri cookieOrigin = null, CancellationToken cancellationToken = default)
    {
        var client = httpClientFactory.CreateClient("AiAssistantHttpClient");
        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (isPreview && !string.IsNullOrEmpty(cookieHeader) && cookieOrigin is not null
            && Uri.TryCreate(url, UriKind.Absolute, out var target)
            && Uri.Compare(target, cookieOrigin, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0)
        {
            request.Headers.TryAddWithoutValidation("Cookie", cookieHeader);
        }

        using var response = await client.SendAsync(request, cancellationToken);
        return (response.StatusCode, await response.Content.ReadAsStringAsync(cancellationToken));
    }

    private static string MakeAbsolute(string url, Uri? siteUrl)
    {
        if (string.IsNullOrEmpty(url) || Uri.IsWellFormedUriString(url, UriKind.Absolute) || siteUrl is null)
            return url;

        return new Uri(siteUrl, url).ToString();
    }
}
