/*
 * Reads the AI connector setting from the setting repository under the key "ServiceConnector" and
 * keeps it in the add-on's memory cache. The sync and async reads share that key and cache entry.
 * On a miss, the stored JSON string is deserialised, and missing or null data gives an empty
 * setting. RemoveCache drops an entry so the next read goes back to the repository.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Json;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.Settings;

internal class AiAssistantSettingLoader : IAiAssistantSettingLoader
{
    private readonly ISettingRepository _settingRepository;
    private readonly IAiAssistantMemoryCache _memoryCache;

    public AiAssistantSettingLoader(ISettingRepository settingRepository, IAiAssistantMemoryCache memoryCache)
    {
        _settingRepository = settingRepository;
        _memoryCache = memoryCache;
    }

    public void RemoveCache(string key)
    {
        _memoryCache.Remove(key);
    }
    
    public AiServiceConnectorSetting GetAiServiceConnectorSetting()
    {
        const string key = "ServiceConnector";
        // An absent entry, or one of another type, counts as a miss.
        if (_memoryCache.Get(key) is AiServiceConnectorSetting setting)
        {
            return setting;
        }

        var settings = _settingRepository.Get(key);
        setting = GetAiServiceConnectorSetting(settings);

        // The empty fallback is cached as well, so a missing row is not read again until
        // RemoveCache clears the key.
        _memoryCache.SetWithSize(key, setting, 16);

        return setting;
    }

    public async Task<AiServiceConnectorSetting> GetAiServiceConnectorSettingAsync()
    { 
        const string key = "ServiceConnector";
        if (_memoryCache.Get(key) is AiServiceConnectorSetting setting)
        {
            return setting;
        }

        var settings = await _settingRepository.GetAsync(key);
        setting = GetAiServiceConnectorSetting(settings);

        _memoryCache.SetWithSize(key, setting, 16);

        return setting;
    }

    /// <summary>
    /// Only the connector part is loaded; IssueScanSetting keeps the new, empty instance from its
    /// initialiser.
    /// </summary>
    public async Task<AiAssistantSetting> GetAiAssistantAsync()
    { 
        return new AiAssistantSetting
        {
            AiServiceConnectorSetting = await GetAiServiceConnectorSettingAsync()
        };
    }

    private AiServiceConnectorSetting GetAiServiceConnectorSetting(Data.Entities.Settings settings)
    {
        if (settings?.String == null)
            return new AiServiceConnectorSetting();

        // A null deserialisation result is also replaced by an empty setting, so callers never
        // receive null from here.
        return UnifiedJsonSerializer.Deserialize<AiServiceConnectorSetting>(settings.String) ?? new AiServiceConnectorSetting();
    }
}
