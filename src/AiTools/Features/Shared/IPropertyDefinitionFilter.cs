/*
 * Provides two predicates over a CMS property definition, one for source properties and one for
 * target properties.
 */
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

public interface IPropertyDefinitionFilter
{
    bool FilterSourceProperty(PropertyDefinition propertyDefinition);

    bool FilterTargetProperty(PropertyDefinition propertyDefinition);
}
