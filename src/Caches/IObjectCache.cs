/*
 * Contract for the keyed object cache: omitting ttl makes an entry permanent, and Get returns null
 * for missing or expired keys.
 */
using System;

namespace Dorvatix.CMS.AiAssistant.Caches
{
    public interface IObjectCache
    {
        object GetOrAdd(string key, Func<string, object> valueFactory, TimeSpan? ttl = null);
        object? Get(string key);
        void Set(string key, object value, TimeSpan? ttl = null);
        void Remove(string key);

        void Clear();
    }
}
