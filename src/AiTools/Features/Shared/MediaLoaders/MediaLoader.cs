/*
 * Opens a stream for media given either as a content reference string or as a URL. References read
 * CMS binary data, and anything else is downloaded over HTTP. The caller receives the stream and
 * is responsible for disposing it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.MediaLoaders
{
    /// <summary>Resolves media content or URLs to a readable stream.</summary>
    internal class MediaLoader : IMediaLoader
    {
        private readonly AiAssistantHttpClientFactory _httpClientFactory;
        private readonly IContentLoader _contentLoader;
        private readonly ILocalizationService _localizationService;

        public MediaLoader(AiAssistantHttpClientFactory httpClientFactory, IContentLoader contentLoader, ILocalizationService localizationService)
        {
            _httpClientFactory = httpClientFactory;
            _contentLoader = contentLoader;
            _localizationService = localizationService;
        }

        /// <summary>
        /// Reference parsing is tried first, so a string such as "42" is loaded as content and not
        /// fetched as a URL. A string that does not parse and is null or empty ends in a localized
        /// InvalidOperationException.
        /// </summary>
        public virtual async Task<Stream?> LoadMediaAsync(string contentLinkOrUrl)
        {
            if (ContentReference.TryParse(contentLinkOrUrl, out var contentReference))
            {
                return LoadMedia(contentReference);
            }

            if (!string.IsNullOrEmpty(contentLinkOrUrl))
            {
                return await LoadMediaFromUrlAsync(contentLinkOrUrl);
            }

            throw new InvalidOperationException(_localizationService.Translate(() => LocalizationResources.MediaLoader.CannotReadSourceContent));
        }

        /// <summary>
        /// HttpClient.GetStreamAsync throws on a non-success status code instead of returning null.
        /// </summary>
        protected virtual Task<Stream?> LoadMediaFromUrlAsync(string url)
        {
            var client = _httpClientFactory.Create(true);

            return client.GetStreamAsync(url)!;
        }

        /// <summary>
        /// Returns null when the reference is not media, cannot be loaded, or has no binary data.
        /// </summary>
        protected virtual Stream? LoadMedia(ContentReference contentReference)
        {
            if (_contentLoader.TryGet<MediaData>(contentReference, out var media) && media.BinaryData != null)
            {
                return media.BinaryData.OpenRead();
            }

            return null;
        }

        protected virtual Stream? LoadMedia(IBinaryStorable binary)
        {
            return binary.BinaryData.OpenRead();
        }
    }
}
