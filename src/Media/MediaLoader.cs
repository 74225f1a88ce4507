/*
 * Turns an image reference into an open stream and a display name. LoadMediaAsync(object) branches
 * on the value's runtime type. A string or an absolute Url is downloaded over HTTP. A relative Url
 * is routed to a media item whose blob is opened. A ContentReference is opened either by a loader
 * resolved for that content or from its binary data. Errors while opening are logged and returned
 * in ErrorMessage instead of being thrown, and the protected virtual helpers let subclasses
 * replace how each source is read.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Web.Routing;

namespace Dorvatix.CMS.AiAssistant.Media;

public class MediaLoader : IMediaLoader
{
    private readonly IUrlResolver _urlResolver;
    private readonly IContentLoader _contentLoader;
    private readonly AiAssistantHttpClientFactory _httpClientFactory;
    private readonly ContentMediaLoaderResolver _contentMediaLoaderResolver;
    private ILogger _logger;
    private ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(MediaLoader)));

    public MediaLoader(IUrlResolver urlResolver, IContentLoader contentLoader, AiAssistantHttpClientFactory httpClientFactory, ContentMediaLoaderResolver contentMediaLoaderResolver)
    {
        _urlResolver = urlResolver;
        _contentLoader = contentLoader;
        _httpClientFactory = httpClientFactory;
        _contentMediaLoaderResolver = contentMediaLoaderResolver;
    }

    /// <summary>
    /// Null or any other type matches no case and returns a result whose properties are all null.
    /// Any Stream that is returned is left open for the caller.
    /// </summary>
    public virtual async Task<MediaLoaderResult> LoadMediaAsync(object value)
    {
        MediaLoaderResult result = new MediaLoaderResult();

        switch (value)
        {
            case string url:
            {
                result.ImageName = PathHelpers.GetFileName(url);

                try
                {
                    result.Stream = await LoadMediaAsync(url).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to load media from URL.", ex);
                    result.ErrorMessage = ex.Message;
                }

                break;
            }

            case Url optimizelyUrl:
            {
                // An empty Url, or one whose text is empty, ends with a blank result and no error
                // message.
                if (optimizelyUrl.IsEmpty())
                {
                    break;
                }

                string optimizelyUrlString = optimizelyUrl.ToString();

                if (string.IsNullOrEmpty(optimizelyUrlString))
                {
                    break;
                }

                // Absolute addresses are downloaded. Relative ones are resolved through site
                // routing instead.
                if (optimizelyUrl.IsAbsoluteUri)
                {
                    result.ImageName = PathHelpers.GetFileName(optimizelyUrlString);

                    try
                    {
                        result.Stream = await LoadMediaAsync(optimizelyUrlString).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Failed to load media from URL.", ex);
                        result.ErrorMessage = ex.Message;
                    }
                }
                else
                {
                    // Only a route that lands on MediaData is opened. Other content or no match
                    // leaves Stream, ImageName and ErrorMessage null.
                    if (_urlResolver.Route(new UrlBuilder(optimizelyUrlString)) is MediaData media)
                    {
                        result.ImageName = media.Name;

                        try
                        {
                            result.Stream = LoadMedia(media);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Failed to load media from media.", ex);
                            result.ErrorMessage = ex.Message;
                        }
                    }
                }

                break;
            }

            case ContentReference contentReference:
            {
                if (!_contentLoader.TryGet(contentReference, out IContent content))
                {
                    Logger.Error("Failed to load content from content reference.");
                    result.ErrorMessage = "Content could not be loaded.";
                    break;
                }

                result.ImageName = content.Name ?? string.Empty;

                // A loader resolved for this content takes precedence. Without one, the reference
                // is loaded again as MediaData, which gives a null Stream if it is not media or
                // has no binary data.
                IContentMediaLoader contentMediaLoader = _contentMediaLoaderResolver.Resolve(content);

                try
                {
                    result.Stream = contentMediaLoader == null 
                        ? LoadMedia(contentReference) 
                        : await contentMediaLoader.LoadAsync(content);
                }
                catch (Exception ex)
                {
                    Logger.Error("Failed to load media from content reference.", ex);
                    result.ErrorMessage = ex.Message;
                }

                break;
            }
        }

        return result;
    }

    /// <summary>
    /// GetStreamAsync throws HttpRequestException on a non-success status, and the caller records
    /// it as ErrorMessage.
    /// </summary>
    protected virtual async Task<Stream> LoadMediaAsync(string url)
    {
        return await _httpClientFactory.Create()
            .GetStreamAsync(url)
            .ConfigureAwait(false);
    }

    protected virtual Stream LoadMedia(ContentReference contentReference)
    {
        if (_contentLoader.TryGet(contentReference, out MediaData media) &&
            media.BinaryData != null)
        {
            return media.BinaryData.OpenRead();
        }

        return null;
    }

    /// <summary>
    /// A null BinaryData throws here, and LoadMediaAsync(object) catches and reports it.
    /// </summary>
    protected virtual Stream LoadMedia(IBinaryStorable binary)
    {
        return binary.BinaryData.OpenRead();
    }
}
