/*
 * Writes property values on a content item in a given language. It either sets one property and
 * returns a success flag, or takes a dictionary keyed by property name and returns a list of
 * results.
 */
using EPiServer.Core;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;

public interface IPropertyUpdater
{
    bool UpdatePropertyValue(IContent ownerContent, string contentLanguage, Guid propertyContentTypeGuid, string propertyName, object value);

    List<UpdatePropertyValueResult> UpdatePropertiesValue(IContent ownerContent, string contentLanguage, Dictionary<string, UpdatePropertyValueModel> properties);
}
