/*
 * Stores the Google connections of all users as one JSON list in the settings table, under the
 * key ModuleConstants.GoogleConnectionsSettingKey. Reads filter that list by user; writes replace
 * the whole list through the setting upsert. Delete and upsert return an empty string on success
 * and the error message otherwise, the form IGoogleConnectionRepository declares.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Json;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

internal class GoogleConnectionRepository(ISettingRepository settingRepository) : IGoogleConnectionRepository
{
    public async Task<IEnumerable<GoogleConnection>> ListAsync(string userId, CancellationToken cancellationToken = default)
        => (await ReadAllAsync()).Where(x => string.Equals(x.UserId, userId, StringComparison.Ordinal)).ToList();

    public async Task<string> DeleteAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var connections = await ReadAllAsync();
        return connections.RemoveAll(x => x.Id == id) == 0
            ? "Google connection not found."
            : await WriteAllAsync(connections, cancellationToken);
    }

    public async Task<string> UpsertAsync(GoogleConnection connection, CancellationToken cancellationToken = default)
    {
        var connections = await ReadAllAsync();
        connections.RemoveAll(x => x.Id == connection.Id);
        connections.Add(connection);
        return await WriteAllAsync(connections, cancellationToken);
    }

    private async Task<List<GoogleConnection>> ReadAllAsync()
    {
        var setting = await settingRepository.GetAsync(ModuleConstants.GoogleConnectionsSettingKey);
        return string.IsNullOrWhiteSpace(setting?.String)
            ? []
            : UnifiedJsonSerializer.Deserialize<List<GoogleConnection>>(setting.String) ?? [];
    }

    private async Task<string> WriteAllAsync(List<GoogleConnection> connections, CancellationToken cancellationToken)
    {
        try
        {
            await settingRepository.UpsertAsync(new global::Dorvatix.CMS.AiAssistant.Data.Entities.Settings
            {
                Key = ModuleConstants.GoogleConnectionsSettingKey,
                String = UnifiedJsonSerializer.Serialize(connections)
            }, cancellationToken);
            return string.Empty;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return exception.Message;
        }
    }
}
