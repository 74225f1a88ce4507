using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Media;

using System;
using System.IO;
using System.Net.Http;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Web.Routing;

/// <summary>
/// Load <see cref="MediaData"/> from <see cref="ContentReference"/>
/// </summary>
public class MediaLoader : IMediaLoader
{
    /// <summary>
    /// The <see cref="IHttpClientFactory"/>
    /// </summary>
    protected readonly IHttpClientFactory HttpClientFactory;

    /// <summary>
    /// The <see cref="IUrlResolver"/>
    /// </summary>
    protected readonly IUrlResolver UrlResolver;

    /// <summary>
    /// The <see cref="IContentLoader"/>
    /// </summary>
    protected readonly IContentLoader ContentLoader;

    /// <summary>
    /// Initializes a new instance of the <see cref="MediaLoader"/> class
    /// </summary>
    /// <param name="httpClientFactory">The <see cref="IHttpClientFactory"/></param>
    /// <param name="urlResolver">The <see cref="IUrlResolver"/></param>
    /// <param name="contentLoader">The <see cref="IContentLoader"/></param>
    public MediaLoader(IHttpClientFactory httpClientFactory, IUrlResolver urlResolver, IContentLoader contentLoader)
    {
        HttpClientFactory = httpClientFactory;
        UrlResolver = urlResolver;
        ContentLoader = contentLoader;
    }

    /// <inheritdoc />
    public virtual async Task<Stream> LoadMediaAsync(object value)
    {
        // Dispatch on the runtime type; any other type, or null, falls through and yields null
        // rather than throwing.
        switch (value)
        {
            case string url:

                // A plain string is always treated as a link and fetched over HTTP, even when it
                // is relative.
                return await LoadMediaAsync(url);

            case EPiServer.Url url:

                // Empty Url values cannot be fetched or routed, so they yield null.
                if (url.IsEmpty())
                {
                    break;
                }

                string urlStr = url.ToString();
                if (string.IsNullOrEmpty(urlStr))
                {
                    break;
                }

                // Absolute links are downloaded; relative ones are resolved through CMS routing
                // instead of HTTP.
                if (url.IsAbsoluteUri)
                {
                    return await LoadMediaAsync(urlStr);
                }

                // Only routes that resolve to media content produce a stream; pages or unresolved
                // paths give null.
                return (UrlResolver.Route(new UrlBuilder(urlStr)) is MediaData media)
                    ? LoadMedia(media)
                    : null;

            case ContentReference contentReference:

                return LoadMedia(contentReference);
        }

        return null;
    }

    /// <summary>
    /// Load media from url
    /// </summary>
    /// <param name="url">The url</param>
    /// <returns>The media stream</returns>
    protected virtual Task<Stream> LoadMediaAsync(string url)
    {
        // A client from the factory reuses pooled handlers, so per-call creation does not exhaust
        // sockets.
        HttpClient client = HttpClientFactory.CreateClient();

        // Non-success status codes make GetStreamAsync throw rather than return null.
        return client.GetStreamAsync(url);
    }

    /// <summary>
    /// Load <see cref="MediaData"/> from <see cref="ContentReference"/>
    /// </summary>
    /// <param name="contentReference">The <see cref="ContentReference"/></param>
    /// <returns>The media stream</returns>
    protected virtual Stream LoadMedia(ContentReference contentReference)
    {
        // TryGet yields false when the content is missing or not MediaData, giving null instead of
        // an exception.
        if (ContentLoader.TryGet(contentReference, out MediaData content))
        {
            // The caller owns the opened stream and must dispose it.
            return content.BinaryData.OpenRead();
        }

        return null;
    }

    /// <summary>
    /// Load <see cref="IBinaryStorable"/>
    /// </summary>
    /// <param name="binary">The <see cref="IBinaryStorable"/></param>
    /// <returns>The media stream</returns>
    protected virtual Stream LoadMedia(IBinaryStorable binary)
    {
        return binary.BinaryData.OpenRead();
    }
}
