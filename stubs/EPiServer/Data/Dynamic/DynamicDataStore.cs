// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Data;
namespace EPiServer.Data.Dynamic;

/// <summary>An object store kept in memory for the life of the host.</summary>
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
            if (value is IDynamicData data)
            {
                data.Id ??= Identity.NewIdentity();
                _items.RemoveAll(i => i is IDynamicData d && Equals(d.Id, data.Id));
            }
            else
            {
                _items.Remove(value);
            }

            _items.Add(value);
            return (value as IDynamicData)?.Id ?? Identity.NewIdentity();
        }
    }
}
