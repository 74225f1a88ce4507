/*
 * Serves a user's Google connections from the shared memory cache and reads the repository only on
 * a miss. All users' lists live in one cache entry, so RemoveCache drops them together after any
 * change to a connection.
 */
using System.Collections.Concurrent;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

internal class GoogleConnectionLoader(IGoogleConnectionRepository repository, IAiAssistantMemoryCache memoryCache) : IGoogleConnectionLoader
{
    public void RemoveCache() => memoryCache.Remove(ModuleConstants.GoogleConnectionsSettingCacheKey);

    public async Task<GoogleConnection> GetAsync(string userId, string email, CancellationToken cancellationToken = default)
    {
        var connections = await GetManyByIdAsync(userId, cancellationToken);
        // Returns null when the user has no connection for this email.
        return connections.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<IEnumerable<GoogleConnection>> GetManyByIdAsync(string userId, CancellationToken cancellationToken = default)
    {
        if (memoryCache.Get(ModuleConstants.GoogleConnectionsSettingCacheKey) is not ConcurrentDictionary<string, List<GoogleConnection>> byUser)
        {
            byUser = new ConcurrentDictionary<string, List<GoogleConnection>>(StringComparer.Ordinal);
            memoryCache.SetWithSize(ModuleConstants.GoogleConnectionsSettingCacheKey, byUser, AiAssistantCacheEntrySizes.GoogleConnectionsKilobytes);
        }

        if (!byUser.TryGetValue(userId ?? string.Empty, out var connections))
        {
            connections = (await repository.ListAsync(userId, cancellationToken)).ToList();
            byUser[userId ?? string.Empty] = connections;
        }

        return connections;
    }
}
