// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Framework.Cache;

public class CacheEvictionPolicy
{
    public static readonly CacheEvictionPolicy Empty = new(null);

    public CacheEvictionPolicy(TimeSpan? expiration) => Expiration = expiration;

    public TimeSpan? Expiration { get; }
}
