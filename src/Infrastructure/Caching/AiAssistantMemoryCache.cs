/*
 * Wraps a dedicated, size-limited MemoryCache for the add-on. The limit is set in MiB and
 * converted to KiB units, and SetWithSize charges each entry its size in KiB, so both sides use
 * one unit. For example, a 64 MiB limit gives 65536 units, of which a 200 KiB entry uses 200.
 */
namespace Dorvatix.CMS.AiAssistant.Infrastructure.Caching;

using Configuration;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;

/// <summary>
/// Owns the private cache used by add-on controllers and services.
/// </summary>
internal sealed class AiAssistantMemoryCache : IAiAssistantMemoryCache
{
    private readonly IMemoryCache _cache;

    public AiAssistantMemoryCache(DorvatixOptions options)
        : this(CreateCache(options))
    {
    }

    /// <summary>
    /// Lets an existing cache be supplied directly, bypassing the options check.
    /// </summary>
    internal AiAssistantMemoryCache(IMemoryCache cache)
    {
        _cache = cache;
    }

    public ICacheEntry CreateEntry(object key)
        => _cache.CreateEntry(key);

    public bool TryGetValue(object key, out object? value)
        => _cache.TryGetValue(key, out value);

    public void Remove(object key)
        => _cache.Remove(key);

    /// <summary>
    /// Disposes the wrapped cache even when it was supplied from outside, so this wrapper owns it.
    /// </summary>
    public void Dispose()
        => _cache.Dispose();

    private static IMemoryCache CreateCache(DorvatixOptions options)
    {
        var limitMiB = options.AiAssistantOptions.MemoryCacheSizeLimitMiB;

        // A zero or negative limit is rejected at construction instead of producing a cache that
        // can hold nothing.
        if (limitMiB <= 0)
        {
            throw new ArgumentOutOfRangeException("MemoryCacheSizeLimitMiB",
                limitMiB,
                "The add-on memory cache size limit must be greater than zero MiB.");
        }

        return new MemoryCache(new MemoryCacheOptions
                               {
                                   SizeLimit = checked(limitMiB * 1024L)
                               });
    }
}

internal static class AiAssistantMemoryCacheExtensions
{
    /// <summary>
    /// Stores a value whose cache-entry size is its estimated serialized size in KiB.
    /// </summary>
    internal static void SetWithSize<T>(this IAiAssistantMemoryCache memoryCache, object key, T value, long sizeKilobytes, TimeSpan? expiration = null)
    {
        // A positive size is required because a size-limited MemoryCache needs a size on every
        // entry.
        if (sizeKilobytes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(sizeKilobytes));
        }

        var options = new MemoryCacheEntryOptions
                      {
                          Size = sizeKilobytes
                      };

        // Without an expiration, the entry stays until it is removed or evicted under size
        // pressure.
        if (expiration.HasValue)
        {
            options.AbsoluteExpirationRelativeToNow = expiration;
        }

        memoryCache.Set(key, value, options);
    }
}
