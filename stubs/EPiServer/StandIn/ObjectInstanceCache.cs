// Part of the CMS stand-in (EPiServer.* is not served here): the CMS object cache, over the app's memory cache.
using EPiServer.Framework.Cache;
using Microsoft.Extensions.Caching.Memory;

namespace EPiServer.StandIn;

public class ObjectInstanceCache : IObjectInstanceCache, IDisposable
{
    private MemoryCache _cache = new(new MemoryCacheOptions());

    public object? Get(string key) => _cache.Get(key);

    public void Insert(string key, object value, CacheEvictionPolicy evictionPolicy)
    {
        var entry = new MemoryCacheEntryOptions();
        if (evictionPolicy?.Expiration is { } expiration)
        {
            if (evictionPolicy.TimeoutType == CacheTimeoutType.Sliding) entry.SlidingExpiration = expiration;
            else entry.AbsoluteExpirationRelativeToNow = expiration;
        }
        _cache.Set(key, value, entry);
    }

    public void Dispose() => _cache.Dispose();
}
