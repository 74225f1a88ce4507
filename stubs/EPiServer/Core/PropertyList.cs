// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

/// <summary>A property holding a list of items of T.</summary>
public class PropertyList<T> : PropertyData
{
    public PropertyList()
    {
        Type = PropertyDataType.Json;
    }

    public IList<T>? List
    {
        get => Value as IList<T>;
        set => Value = value;
    }

    public override Type PropertyValueType => typeof(IList<T>);
}
