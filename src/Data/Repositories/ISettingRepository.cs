/*
 * Reads settings by string key, one at a time or several at once, in both async and blocking
 * forms. It also upserts a single Settings entity.
 */
using Dorvatix.CMS.AiAssistant.Data.Entities;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

// The namespace ~.Settings would hide the entity, so the name is bound to it here.
using Settings = Dorvatix.CMS.AiAssistant.Data.Entities.Settings;

interface ISettingRepository : IRepository<Settings>
{
    Task<List<Settings>> GetManyAsync(params string[] keys);
    List<Settings> GetMany(params string[] keys);
    Task<Settings?> GetAsync(string key);
    Settings? Get(string key);
    Task UpsertAsync(Settings setting, CancellationToken cancellationToken = default);
}
