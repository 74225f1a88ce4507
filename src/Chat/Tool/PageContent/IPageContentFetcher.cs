/*
 * Internal contract that builds public and preview URLs for a content reference and language, then
 * fetches a URL and returns the HTTP status with the HTML.
 */
using System.Net;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageContent;

internal interface IPageContentFetcher
{
    string GetPublicUrl(
        ContentReference contentReference,
        string language,
        UnifiedApplication unifiedApplication = null);

    string GetPreviewUrl(ContentReference contentReference, string language);

    /// <summary>
    /// The cookie header and its origin are optional and go along with the isPreview flag.
    /// </summary>
    Task<(HttpStatusCode StatusCode, string Html)> GetPageTextAsync(
        string url,
        bool isPreview,
        string cookieHeader = null,
        Uri cookieOrigin = null,
        CancellationToken cancellationToken = default);
}
