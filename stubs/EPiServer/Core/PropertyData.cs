// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

/// <summary>One property of a content item: its name, type and value.</summary>
public abstract class PropertyData
{
    public virtual string Name { get; set; } = string.Empty;
    public virtual object? Value { get; set; }
    public virtual bool IsNull => Value is null || (Value is string s && s.Length == 0);
    public virtual Type PropertyValueType => Value?.GetType() ?? typeof(object);
    public virtual PropertyDataType Type { get; set; } = PropertyDataType.String;
    public bool IsPropertyData { get; set; } = true;
    public bool IsMetaData { get; set; }
    public bool IsLanguageSpecific { get; set; } = true;
    public int PropertyDefinitionID { get; set; }
    public string? DisplayName { get; set; }

    public string TranslateDisplayName() => string.IsNullOrEmpty(DisplayName) ? Name : DisplayName!;

    public virtual PropertyData CreateWritableClone() => (PropertyData)MemberwiseClone();
}
