/*
 * Decides which property definitions can act as sources and which as targets; each method returns
 * true when a property fails its checks and false when it passes. Sources may hold Json,
 * ContentReference or LongString data, but a LongString passes only when its type is named
 * XhtmlString. Targets must hold String or LongString data and also have a type named String or
 * LongString, so custom types stored as strings fail.
 */
using System.Diagnostics.CodeAnalysis;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

internal class PropertyDefinitionFilter : IPropertyDefinitionFilter
{
    /// <summary>
    /// Built on first read and kept in the property's backing field.
    /// </summary>
    private List<PropertyDataType> _allowedSourcePropertyDataTypes
        => field ??= [PropertyDataType.Json, PropertyDataType.ContentReference, PropertyDataType.LongString];

    private List<PropertyDataType> _allowedTargetPropertyDataTypes
        => field ??= [PropertyDataType.String, PropertyDataType.LongString];

    public bool FilterSourceProperty(PropertyDefinition propertyDefinition)
    {
        if (!_allowedSourcePropertyDataTypes.Contains(propertyDefinition.Type.DataType))
        {
            return true;
        }

        if (propertyDefinition.Type.DataType == PropertyDataType.LongString &&
            propertyDefinition.Type.Name != "XhtmlString")
        {
            return true;
        }

        return false;
    }

    public bool FilterTargetProperty(PropertyDefinition propertyDefinition)
    {
        if (!_allowedTargetPropertyDataTypes.Contains(propertyDefinition.Type.DataType))
        {
            return true;
        }

        if (propertyDefinition.Type.Name != "String" && propertyDefinition.Type.Name != "LongString")
        {
            return true;
        }

        return false;
    }
}
