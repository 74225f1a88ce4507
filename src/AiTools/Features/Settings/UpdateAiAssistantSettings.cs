/*
 * Request and response types for a settings update; the Required attributes reject a missing
 * nested connector object or an empty connector name before the update runs.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.CMS.AiAssistant.Settings;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Settings;

public class UpdateAiAssistantSettingsResponse : ResultDataResponse<AiAssistantSetting>;

public class UpdateAiAssistantSettingsInput
{
    [Required]
    public AiServiceConnectorSettingsInput AiServiceConnectorSetting { get; set; } = null!;

    public class AiServiceConnectorSettingsInput
    {
        [Required]
        public string AiServiceConnector { get; set; } = null!;
    }
}
