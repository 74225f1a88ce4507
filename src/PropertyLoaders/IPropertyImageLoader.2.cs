/*
 * Contract for fetching a content property's image as a Base64 string.
 */
namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

public interface IPropertyImageLoader
{
    Task<string> GetImageAsBase64Async(string contentId, string propertyName, string language, Dictionary<string, object> additionalData);
}
