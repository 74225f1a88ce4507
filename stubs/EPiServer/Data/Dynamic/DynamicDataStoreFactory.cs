// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Data.Dynamic;

public class DynamicDataStoreFactory
{
    private readonly System.Collections.Concurrent.ConcurrentDictionary<Type, DynamicDataStore> _stores = new();

    public static DynamicDataStoreFactory Instance { get; } = new();

    public DynamicDataStore? GetStore(Type type) => _stores.TryGetValue(type, out var store) ? store : null;

    public DynamicDataStore CreateStore(Type type) => _stores.GetOrAdd(type, _ => new DynamicDataStore());
}
