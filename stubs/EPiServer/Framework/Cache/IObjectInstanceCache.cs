// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Cache;

public interface IObjectInstanceCache
{
    object? Get(string key);
    void Insert(string key, object value, CacheEvictionPolicy evictionPolicy);
}
