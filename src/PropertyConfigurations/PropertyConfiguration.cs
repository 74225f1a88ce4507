/*
 * Maps source properties of one content type to a target property, tied to a decorating attribute
 * and a language; instances are kept in PropertyConfigurationRegistry.
 */
using EPiServer.DataAbstraction;
using System.Collections;

namespace Dorvatix.CMS.AiAssistant.PropertyConfigurations;

public class PropertyConfiguration
{
    public int ContentTypeId { get; set; }

    public Guid ContentTypeGuid { get; set; }

    public Type? ModelType { get; set; }

    public bool IsMediaData { get; set; }

    /// <summary>
    /// Or takes the first non-blank source value; any other value concatenates all of them.
    /// </summary>
    public PropertyCombinationType SourcePropertyCombinationType { get; set; }

    public IEnumerable<string> SourcePropertyNames { get; set; } = [];

    public string TargetPropertyName { get; set; }

    /// <summary>
    /// The attribute being decorated.
    /// This decides which PropertyConfigurations are active for the current content instance
    /// and should take affect when generating the preview/final prompt.
    /// </summary>
    public Type AttributeType { get; set; }

    public string Language { get; set; }
}
