/*
 * Reads content properties as one string for a given content reference and language, with a
 * dictionary of extra data.
 */
using System.Collections.Generic;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.PropertyLoaders;

public interface IPropertyTextLoader
{
    string GetPropertyAsString(
        ContentReference contentReference,
        string propertyName,
        string language,
        Dictionary<string, object> additionalData);

    /// <summary>
    /// The second overload takes several property names and a PropertyCombinationType that governs
    /// how they combine.
    /// </summary>
    string GetPropertyAsString(
        ContentReference contentReference,
        PropertyCombinationType combinationType,
        IEnumerable<string> propertyNames,
        string language,
        Dictionary<string, object> additionalData);
}
