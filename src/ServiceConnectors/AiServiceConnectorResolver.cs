/*
 * Picks the AI service connector named by the stored connector setting, loading that setting
 * synchronously or asynchronously and sharing one matching routine. When no registered connector
 * reports the configured value, it falls back to DorvatixAiServiceConnector if registered,
 * otherwise to the first registered connector. It throws a localized error only when no connectors
 * are registered at all.
 */
using System.Linq;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Settings;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

internal class AiServiceConnectorResolver : IAiServiceConnectorResolver
{
    IEnumerable<IAiServiceConnector> serviceConnectors;
    IAiAssistantSettingLoader aiAssistantSettingLoader;
    ILocalizationService localizationService;

    public AiServiceConnectorResolver(IEnumerable<IAiServiceConnector> serviceConnectors, IAiAssistantSettingLoader aiAssistantSettingLoader, ILocalizationService localizationService)
    {
        this.serviceConnectors = serviceConnectors;
        this.aiAssistantSettingLoader = aiAssistantSettingLoader;
        this.localizationService = localizationService;
    }

    public async Task<IAiServiceConnector> ResolveAsync()
    {
        var aiServiceConnectorSetting = await aiAssistantSettingLoader.GetAiServiceConnectorSettingAsync();
        return GetServiceConnector(aiServiceConnectorSetting);
    }

    public IAiServiceConnector Resolve()
    {
        var aiServiceConnectorSetting = aiAssistantSettingLoader.GetAiServiceConnectorSetting();
        return GetServiceConnector(aiServiceConnectorSetting);
    }

    public IAiServiceConnector GetServiceConnector(AiServiceConnectorSetting aiServiceConnectorSetting)
    {
        // The first connector whose GetSettingValue equals the setting wins, so registration order
        // decides between duplicates.
        var serviceConnector = serviceConnectors.FirstOrDefault(x => x.GetSettingValue() == aiServiceConnectorSetting.AiServiceConnector);
        if (serviceConnector == null)
        {
            // Example: a setting naming an unregistered connector still resolves to the fallback
            // without any error.
            var defaultServiceConnector = serviceConnectors.FirstOrDefault(x => x.GetType() == typeof(DorvatixAiServiceConnector))
                                          ?? serviceConnectors.FirstOrDefault();
            if (defaultServiceConnector == null)
            {
                throw new AiAssistantException(
                    string.Format(
                        localizationService.Translate(() =>
                            LocalizationResources.ServiceConnector.AiServiceConnectorNotFound),
                        aiServiceConnectorSetting.AiServiceConnector));
            }

            return defaultServiceConnector;
        }

        return serviceConnector;
    }
}
