// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

/// <summary>A property holding a list of items (stored as JSON by the CMS).</summary>
public class PropertyList<T> : PropertyData
{
    private IList<T>? _list;

    public PropertyList() { }

    public override object Value { get => _list!; set => _list = value as IList<T> ?? (value as IEnumerable<T>)?.ToList(); }

    public override Type PropertyValueType => typeof(IList<T>);

    public override PropertyDataType Type => PropertyDataType.Json;
}
