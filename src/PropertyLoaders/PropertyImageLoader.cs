/*
 * Produces an embeddable base64 image from content. The content overload resolves the common draft
 * and takes the image value from the content itself when it is media, or otherwise from a property
 * path through GetPropertyData. It then hands that value to the object overload, which loads a
 * stream through the media loader. SVG text is passed through, and any other image is decoded,
 * shrunk to fit 1024 pixels, cleared of its EXIF profile and re-encoded as WebP. Failures come
 * back as an ErrorMessage on the result, except for the validation checks.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using EPiServer.Core;
using Dorvatix.CMS.AiAssistant.ContentLoaders;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Media;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.Metadata.Profiles.Exif;
using SixLabors.ImageSharp.Processing;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders
{
    public class PropertyImageLoader : PropertyContentLoaderBase, IPropertyImageLoader
    {
        private ILocalizationService _localizationService;
        private readonly ICommonDraftContentResolver _commonDraftContentResolver;
        /// <summary>
        /// Upper bound for both the width and the height after resizing.
        /// </summary>
        protected const int MaxPixels = 1024;

        protected readonly IMediaLoader MediaLoader;

        public PropertyImageLoader(IMediaLoader mediaLoader,
            ILocalizationService localizationService,
            ICommonDraftContentResolver commonDraftContentResolver)
        {
            _localizationService = localizationService;
            _commonDraftContentResolver = commonDraftContentResolver;
            MediaLoader = mediaLoader;
        }

        /// <summary>
        /// Takes whatever value the media loader accepts. When no stream comes back, the loader's
        /// error message is returned with no image. Decoding errors from Image.Load are not caught
        /// here and reach the caller.
        /// </summary>
        public virtual async Task<PropertyImageLoaderResult> GetImageAsBase64Async(object value)
        {
            var mediaResult = await MediaLoader.LoadMediaAsync(value).ConfigureAwait(false);
            var imageName = mediaResult.ImageName;

            // await using disposes the stream on every return path, and the language allows it to
            // be null.
            await using var stream = mediaResult.Stream;
            if (stream == null)
            {
                return new PropertyImageLoaderResult
                {
                    ImageName = imageName,
                    ErrorMessage = mediaResult.ErrorMessage
                };
            }

            // SVG is embedded as its own text only when the name ends in .svg and the helper also
            // confirms the content. Otherwise the stream goes on to the raster path.
            if (imageName != null
                && imageName.EndsWith(".svg", StringComparison.OrdinalIgnoreCase)
                && ImageHelpers.TryReadStreamIfSvg(stream, out var svgContent))
            {
                var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(svgContent));

                return new PropertyImageLoaderResult
                {
                    ImageName = imageName,
                    EmbeddedBase64 = ImageHelpers.BuildEmbeddedSvgBase64Image(base64),
                    SourceContentLink = value
                };
            }

            using var image = Image.Load(stream);

            // Resizing and EXIF removal both happen before ToBase64 saves, so the WebP output
            // carries neither the original size nor that profile.
            ResizeImage(image);
            RemoveExif(image);

            return new PropertyImageLoaderResult
            {
                ImageName = imageName,
                EmbeddedBase64 = ToBase64(image),
                SourceContentLink = value
            };
        }

        /// <summary>
        /// Resolves the common draft of the content in the given language. Both validation failures
        /// are thrown as ValidationException before the try block, so they are not turned into an
        /// error result.
        /// </summary>
        public virtual async Task<PropertyImageLoaderResult> GetImageAsBase64Async(
            ContentReference contentReference, string propertyName, string language, 
            System.Collections.Generic.Dictionary<string, object> additionalData)
        {
            var content = _commonDraftContentResolver.GetCommonDraftContent(contentReference, language);

            if (content == null)
            {
                throw new ValidationException(string.Format(_localizationService.Translate(() => LocalizationResources.PropertyLoader.PropertyValueIsNull), contentReference));
            }

            // Media content is the image itself, so it needs no property name.
            if (content is not MediaData && string.IsNullOrEmpty(propertyName))
            {
                throw new ValidationException(_localizationService.Translate(() => LocalizationResources.PropertyLoader.SourcePropertyNotSpecified));
            }

            try
            {
                // For other content the path may pass through blocks and content areas as
                // GetPropertyData allows. A missing property and a null value both lead to the
                // null-value error below.
                var imageValue = content is MediaData ? content.ContentLink : GetPropertyData(content, propertyName)?.Value;
                if (imageValue == null)
                {
                    return new PropertyImageLoaderResult
                    {
                        ImageName = content.Name,
                        ErrorMessage = _localizationService.Translate(() => LocalizationResources.PropertyLoader.PropertyValueIsNull)
                    };
                }

                return await GetImageAsBase64Async(imageValue).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors are logged with the property, content and language, and only the
                // exception message is returned to the caller.
                ServiceLocator.Current.GetRequiredService<ILoggerFactory>().CreateLogger<PropertyImageLoader>()
                    .LogError(ex, "An error occurred when loading the image from the property {PropertyName} of content {ContentId} in the language {Language}", propertyName, contentReference, language);

                return new PropertyImageLoaderResult
                {
                    ImageName = content.Name,
                    ErrorMessage = ex.Message
                };
            }
        }

        /// <summary>
        /// Images within 1024 on both sides are returned unchanged, so nothing is enlarged.
        /// Otherwise the longer side becomes 1024 and the other side keeps the ratio: 3000x1500 has
        /// ratio 2 and gives 1024x512, and 800x1600 has ratio 0.5 and gives 512x1024. A square
        /// 2048x2048 has ratio 1, which is not above 1, so it gives 1024x1024.
        /// </summary>
        protected virtual void ResizeImage(Image image)
        {
            if (image != null && image.Width <= MaxPixels && image.Height <= MaxPixels)
            {
                return;
            }

            var aspectRatio = (double)image.Width / image.Height;

            var width = Convert.ToInt32(aspectRatio > 1.0 ? MaxPixels : MaxPixels * aspectRatio);
            var height = Convert.ToInt32(aspectRatio > 1.0 ? MaxPixels / aspectRatio : MaxPixels);

            image.Mutate(x => x.Resize(width, height));
        }

        /// <summary>
        /// Only the EXIF profile is cleared; all other metadata on the image is left as it is.
        /// </summary>
        protected virtual void RemoveExif(Image image)
        {
            // Set Metadata.ExifProfile to null so that when we save to webp, it wont be included
            image.Metadata.ExifProfile = null;
        }

        /// <summary>
        /// Encodes the whole image into memory with default WebP settings, then wraps the base64
        /// text with BuildEmbeddedWebpBase64Image.
        /// </summary>
        protected virtual string ToBase64(Image image)
        {
            using var ms = new MemoryStream();
            image.Save(ms, new WebpEncoder());
            var base64 = Convert.ToBase64String(ms.ToArray());

            return ImageHelpers.BuildEmbeddedWebpBase64Image(base64);
        }
    }
}
