// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Reflection;

namespace EPiServer.Data.Dynamic;

/// <summary>
/// Stores live only in memory, unlike the CMS's database-backed Dynamic Data Store.
/// </summary>
public class DynamicDataStoreFactory
{
    private readonly Dictionary<string, DynamicDataStore> _stores = [];

    public static DynamicDataStoreFactory Instance { get; set; } = new();

    public DynamicDataStore? GetStore(Type type)
    {
        lock (_stores) return _stores.GetValueOrDefault(StoreName(type));
    }

    public DynamicDataStore CreateStore(Type type)
    {
        var name = StoreName(type);
        lock (_stores)
        {
            if (!_stores.TryGetValue(name, out var store)) _stores[name] = store = new DynamicDataStore();
            return store;
        }
    }

    private static string StoreName(Type type) => type.GetCustomAttribute<EPiServerDataStoreAttribute>()?.StoreName ?? type.FullName!;
}
