/*
 * Reads all assistant settings and lists the service connectors. It updates two settings groups
 * separately, the AI service connector and issue scanning, and both updates return the same
 * response type.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Settings;

public interface IAiAssistantSettingService
{
    Task<GetAiAssistantSettingsResponse> GetSettingsAsync();

    Task<UpdateAiAssistantSettingResponse> UpdateAiServiceConnectorSettingAsync(UpdateAiServiceConnectorSettingInput input);

    Task<UpdateAiAssistantSettingResponse> UpdateIssueScanSettingAsync(UpdateIssueScanSettingInput input);

    Task<ListAiServiceConnectorsResponse> ListServiceConnectorsAsync();
}
