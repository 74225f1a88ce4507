/*
 * Picks the active service connector, either async or sync, or returns the one for a given
 * connector setting.
 */
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Settings;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

public interface IAiServiceConnectorResolver
{
    Task<IAiServiceConnector> ResolveAsync();
    IAiServiceConnector Resolve();

    IAiServiceConnector GetServiceConnector(
        AiServiceConnectorSetting aiAssistantSetting);
}
