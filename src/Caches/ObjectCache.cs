/*
 * Thread-safe in-memory key-value cache where each entry may carry its own time-to-live. Reads
 * treat expired entries as missing, and the next GetOrAdd replaces them, but they stay stored
 * until they are overwritten, removed or cleared.
 */
using System;
using System.Collections.Concurrent;

namespace Dorvatix.CMS.AiAssistant.Caches
{
    internal class ObjectCache : IObjectCache
    {
        private readonly ConcurrentDictionary<string, CacheItem> _cache = new();

        public object GetOrAdd(string key, Func<string, object> valueFactory, TimeSpan? ttl = null)
        {
            // AddOrUpdate swaps an expired entry per key, but the factory runs outside the
            // dictionary's lock, so under contention it may be called more than once.
            return _cache.AddOrUpdate(
                key,
                _ => new CacheItem(valueFactory(key), ttl),
                (_, existing) => existing.IsExpired
                    ? new CacheItem(valueFactory(key), ttl)
                    : existing)
                .Value;
        }

        public object? Get(string key) =>
            _cache.TryGetValue(key, out var c) && !c.IsExpired ? c.Value : null;

        public void Set(string key, object value, TimeSpan? ttl = null) =>
            _cache[key] = new CacheItem(value, ttl);

        public void Remove(string key) =>
            _cache.TryRemove(key, out _);

        public void Clear() => _cache.Clear();

        private class CacheItem
        {
            public object Value { get; }
            private DateTime? Expiration { get; }

            public CacheItem(object value, TimeSpan? ttl = null)
            {
                Value = value;
                // A null ttl leaves Expiration unset, so the entry never expires.
                if (ttl.HasValue)
                    Expiration = DateTime.UtcNow.Add(ttl.Value);
            }

            public bool IsExpired =>
                Expiration.HasValue && DateTime.UtcNow > Expiration.Value;
        }

    }
}
