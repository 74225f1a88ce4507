// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public abstract class PropertyData
{
    public abstract object Value { get; set; }

    public abstract Type PropertyValueType { get; }

    public abstract PropertyDataType Type { get; }

    public string Name { get; set; } = string.Empty;

    public string? DisplayName { get; set; }

    public virtual bool IsNull => Value switch
    {
        null => true,
        string text => text.Length == 0,
        XhtmlString html => html.IsEmpty,
        ContentArea area => area.Items.Count == 0,
        ContentReference link => ContentReference.IsNullOrEmpty(link),
        System.Collections.ICollection list => list.Count == 0,
        _ => false,
    };

    /// <summary>True for the site's own (user defined) properties.</summary>
    public bool IsPropertyData { get; set; } = true;

    /// <summary>True for the CMS's built-in properties (name, links, dates...).</summary>
    public bool IsMetaData { get; set; }

    public bool IsLanguageSpecific { get; set; }

    public int PropertyDefinitionID { get; set; }

    public string TranslateDisplayName() => string.IsNullOrEmpty(DisplayName) ? Name : DisplayName;
}
