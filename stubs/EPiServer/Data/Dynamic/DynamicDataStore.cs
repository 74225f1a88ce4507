// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Data.Dynamic;

/// <summary>A store of objects of one type, held in memory.</summary>
public class DynamicDataStore
{
    private readonly List<object> _items = [];

    public IEnumerable<T> LoadAll<T>()
    {
        lock (_items) return _items.OfType<T>().ToList();
    }

    public Identity Save(object value)
    {
        lock (_items)
        {
            var data = value as IDynamicData;
            if (data != null && data.Id == null) data.Id = Identity.NewIdentity();
            if (!_items.Contains(value))
            {
                _items.RemoveAll(i => data != null && i is IDynamicData existing && existing.Id == data.Id);
                _items.Add(value);
            }
            return data?.Id ?? Identity.NewIdentity();
        }
    }
}
