// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

/// <summary>The properties of a content item, found by name.</summary>
public class PropertyDataCollection : IEnumerable<PropertyData>
{
    private readonly List<PropertyData> _items = [];

    public PropertyData? this[string name] => _items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));

    public int Count => _items.Count;

    public void Add(PropertyData property)
    {
        _items.RemoveAll(p => string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase));
        _items.Add(property);
    }

    public IEnumerator<PropertyData> GetEnumerator() => _items.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
}
