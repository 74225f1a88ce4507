/*
 * Loads the image referenced by a content property and returns it as a base64 JPEG string. It
 * resolves the content in the requested or master language, reads the property value and asks
 * IMediaLoader for a stream. It then decodes the image with ImageSharp, scales it down to fit
 * within MaxPixels on each side and re-encodes it as JPEG. A missing content item, property value
 * or stream yields null, as does any exception, which is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.Media;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

public class PropertyImageLoader : PropertyContentLoaderBase, IPropertyImageLoader
{
    /// <summary>
    /// Upper bound in pixels for both the width and the height of the returned image.
    /// </summary>
    protected const int MaxPixels = 1024;
    protected readonly IMediaLoader MediaLoader;

    public PropertyImageLoader(IContentLoader contentLoader,
        IContentVersionRepository contentVersionRepository,
        IMediaLoader mediaLoader)
        : base(contentLoader, contentVersionRepository)
    {
        MediaLoader = mediaLoader;
    }

    public virtual async Task<string?> GetImageAsBase64Async(string? contentId,
                                                             string? propertyName,
                                                             string? language,
                                                             Dictionary<string, object?>? additionalData)
    {
        try
        {
            // With no language given, the content's master language version is used.
            LanguageSelector languageSelector = string.IsNullOrEmpty(language)
                ? LanguageSelector.MasterLanguage()
                : new LanguageSelector(language);

            IContent? content = GetContent(contentId, languageSelector, additionalData);

            if (content is null)
            {
                return null;
            }

            PropertyData? propertyData = GetPropertyData(content, propertyName);
            object? propertyValue = propertyData?.Value;

            if (propertyValue is null)
            {
                return null;
            }

            // The stream is disposed when the method exits, after the image has been decoded from
            // it.
            await using Stream? mediaStream = await MediaLoader.LoadMediaAsync(propertyValue);

            if (mediaStream is null)
            {
                return null;
            }

            using Image image = Image.Load(mediaStream);
            ResizeImage(image);

            return ToBase64(image);
        }
        catch (Exception ex)
        {
            // The logger is resolved through the service locator only when an error occurs. The
            // exception is swallowed, so callers see a failure the same way they see a missing
            // image.
            ServiceLocator.Current
                          .GetRequiredService<ILoggerFactory>()
                          .CreateLogger<PropertyImageLoader>()
                          .LogError(ex,
                                    "An error occurred when loading the image from the property {PropertyName} of " +
                                    "content {ContentId} in the language {Language}",
                                    propertyName,
                                    contentId,
                                    language);
        }

        return null;
    }

    protected virtual void ResizeImage(Image? image)
    {
        // && binds tighter than ||, so images no larger than 1024x1024 are returned unchanged.
        if (image is null || image.Width <= MaxPixels && image.Height <= MaxPixels)
        {
            return;
        }

        // Width over height drives which side is pinned at MaxPixels. For 3000x2000 the ratio is
        // 1.5, giving 1024 by 683, since 682.67 is rounded. For 1500x3000 the ratio is 0.5, giving
        // 512 by 1024. A square takes the else branch and becomes 1024x1024.
        double ratio = (double) image.Width / image.Height;

        if (ratio > 1)
        {
            image.Mutate(x => x.Resize(MaxPixels, Convert.ToInt32(MaxPixels / ratio)));
        }
        else
        {
            image.Mutate(x => x.Resize(Convert.ToInt32(MaxPixels * ratio), MaxPixels));
        }
    }
    protected virtual string ToBase64(Image image)
    {
        using MemoryStream ms = new MemoryStream();

        // The output is always encoded as JPEG, whatever the source format.
        image.Save(ms, new JpegEncoder());

        return Convert.ToBase64String(ms.ToArray());
    }
}
