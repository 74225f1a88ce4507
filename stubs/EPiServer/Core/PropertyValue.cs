// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

/// <summary>A property holding any value; the stand-in keeps every property of the content file in one.</summary>
public class PropertyValue : PropertyData
{
    public PropertyValue() { }

    public PropertyValue(string name, object? value, PropertyDataType type)
    {
        Name = name;
        Value = value;
        Type = type;
    }
}
