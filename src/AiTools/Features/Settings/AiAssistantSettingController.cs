/*
 * Exposes admin endpoints for reading the add-on settings, changing the AI service connector or
 * the issue scan priority, and listing the available connectors. Each action forwards its input to
 * the settings service and converts the service's response object with ToActionResult. The get and
 * update service methods turn their own exceptions into unsuccessful responses, so errors reach
 * the client through that response.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.CMS.AiAssistant.Settings;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Settings
{
    public class AiAssistantSettingController : AiToolsAdminApiControllerBase
    {
        private readonly IAiAssistantSettingService _service;

        public AiAssistantSettingController(IAiAssistantSettingService service)
        {
            _service = service;
        }

        [HttpGet]
        [AiToolsValidateInput]
        [AiToolsHandleException]
        public async Task<ActionResult<GetAiAssistantSettingsResponse>> Get()
        {
            var result = await _service.GetSettingsAsync();

            return result.ToActionResult(this);
        }

        [HttpPost]
        [AiToolsValidateInput]
        [AiToolsHandleException]
        public async Task<ActionResult<UpdateAiAssistantSettingResponse>> UpdateAiServiceConnectorSetting([FromBody]UpdateAiServiceConnectorSettingInput input)
        {
            var result = await _service.UpdateAiServiceConnectorSettingAsync(input);

            return result.ToActionResult(this);
        }

        [HttpPost]
        [AiToolsValidateInput]
        [AiToolsHandleException]
        public async Task<ActionResult<UpdateAiAssistantSettingResponse>> UpdateIssueScanSetting([FromBody] UpdateIssueScanSettingInput input)
        {
            var result = await _service.UpdateIssueScanSettingAsync(input);

            return result.ToActionResult(this);
        }

        [HttpGet]
        [AiToolsValidateInput]
        [AiToolsHandleException]
        public async Task<ActionResult<ListAiServiceConnectorsResponse>> ListServiceConnectors()
        {
            var result = await _service.ListServiceConnectorsAsync();

            return result.ToActionResult(this);
        }
    }

    public class AiServiceConnectorSettingInput
    {
        /// <summary>
        /// Holds a connector's setting value as returned by GetSettingValue, not its display name.
        /// </summary>
        [Required]
        public required string AiServiceConnector { get; set; }
    }

    public class UpdateAiServiceConnectorSettingInput : AiServiceConnectorSettingInput;

    public class UpdateIssueScanSettingInput
    {
       /// <summary>
       /// Checked by IssueScanPriorityAttribute: null passes, and a number must be one of the fixed
       /// scan priorities, such as 0.5.
       /// </summary>
       [property: IssueScanPriority]
       public double? DutyCycle { get; set; }
    }

    /// <summary>
    /// Describes one connector for the list endpoint. Key is the display name, and Value is the
    /// setting value to send back when choosing it. IsDisabled and IsLicensed come from the
    /// service's license check.
    /// </summary>
    public class AiServiceConnectorModel
    {
        public string Key { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
        public bool IsDisabled { get; set; }
        public bool IsLicensed { get; set; }
    }

    public class ListAiServiceConnectorsResponse : ListResponse<AiServiceConnectorModel>;

    public class UpdateAiAssistantSettingResponse : ResultDataResponse<AiAssistantSetting>;

    public class GetAiAssistantSettingsResponse : ResultDataResponse<AiAssistantSetting>;
}
