// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Cache;

public class CacheEvictionPolicy
{
    public static CacheEvictionPolicy Empty { get; } = new();

    public CacheEvictionPolicy() { }

    public TimeSpan? Expiration { get; }

    public CacheTimeoutType TimeoutType { get; }
}
