/*
 * Gives each cache key its own one-at-a-time gate so concurrent fills of the same report wait in
 * turn while different keys proceed freely. A shared dictionary holds a reference-counted entry
 * per key; callers count in before waiting, and the returned lease releases the gate and counts
 * out on dispose, removing the entry once nobody holds or awaits it.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal static class GoogleAnalyticsCacheLock
{
    private static readonly object Sync = new();
    private static readonly Dictionary<string, Entry> Entries = new(StringComparer.Ordinal);

    internal static async Task<IDisposable> AcquireAsync(string cacheKey, CancellationToken cancellationToken)
    {
        Entry entry;
        lock (Sync)
        {
            if (!Entries.TryGetValue(cacheKey, out entry!))
            {
                entry = new Entry();
                Entries.Add(cacheKey, entry);
            }

            // Counting in under the lock, before waiting, keeps the entry from being removed and
            // its gate disposed while this caller waits.
            entry.Users++;
        }

        try
        {
            await entry.Gate.WaitAsync(cancellationToken);
            return new Lease(cacheKey, entry);
        }
        catch
        {
            ReleaseReference(cacheKey, entry);
            throw;
        }
    }

    private static void ReleaseReference(string cacheKey, Entry entry)
    {
        lock (Sync)
        {
            entry.Users--;
            if (entry.Users == 0)
            {
                Entries.Remove(cacheKey);
                entry.Gate.Dispose();
            }
        }
    }

    private sealed class Entry
    {
        internal SemaphoreSlim Gate { get; } = new(1, 1);

        internal int Users { get; set; }
    }

    private sealed class Lease : IDisposable
    {
        private Entry? _entry;
        private readonly string _cacheKey;

        public Lease(string cacheKey, Entry entry)
        {
            _cacheKey = cacheKey;
            _entry = entry;
        }

        public void Dispose()
        {
            // Exchanging to null makes a second Dispose a no-op, so the gate is never released
            // twice.
            var entry = Interlocked.Exchange(ref _entry, null);

            if (entry is null)
            {
                return;
            }

            entry.Gate.Release();
            ReleaseReference(_cacheKey, entry);
        }
    }
}
