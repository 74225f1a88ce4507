/*
 * Contract for reading a content property's value as a string.
 */
namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

public interface IPropertyTextLoader
{
    string GetPropertyAsString(string contentId, string propertyName, string language, Dictionary<string, object> additionalData);
}
