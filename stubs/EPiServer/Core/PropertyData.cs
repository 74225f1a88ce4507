// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public abstract class PropertyData
{
    public abstract object Value { get; set; }

    public abstract Type PropertyValueType { get; }

    public abstract PropertyDataType Type { get; }

    public string Name { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public virtual bool IsNull => Value is null || Value is string s && s.Length == 0;

    /// <summary>True for the site's own (user defined) properties.</summary>
    public bool IsPropertyData { get; set; } = true;

    /// <summary>True for the CMS's built-in properties (name, links, dates...).</summary>
    public bool IsMetaData { get; set; }

    public bool IsLanguageSpecific { get; set; }

    public int PropertyDefinitionID { get; set; }

    public string TranslateDisplayName() => string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;
}
