/*
 * Loads connector and assistant settings, with connector settings available both async and sync,
 * and drops a cached entry by key.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Settings;

namespace Dorvatix.CMS.AiAssistant.Settings;

public interface IAiAssistantSettingLoader
{
    Task<AiServiceConnectorSetting> GetAiServiceConnectorSettingAsync();
    Task<AiAssistantSetting> GetAiAssistantAsync();
    AiServiceConnectorSetting GetAiServiceConnectorSetting();
    void RemoveCache(string key);
}
