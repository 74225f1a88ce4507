/*
 * Fetches an image as Base64 in one of two ways: from a raw value, or from a content reference,
 * property name and language plus a dictionary of extra data.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

public interface IPropertyImageLoader
{
    Task<PropertyImageLoaderResult> GetImageAsBase64Async(object value);

    Task<PropertyImageLoaderResult> GetImageAsBase64Async(
        ContentReference contentReference,
        string propertyName,
        string language,
        Dictionary<string, object> additionalData);
}
