/*
 * Admin API endpoint that returns the OAuth2 settings from IGoogleOAuth2ConfigurationService.
 * Success or failure travels in the response object, and ToActionResult maps it.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Configuration;

public class GoogleConfigurationController(IGoogleOAuth2ConfigurationService service) : AiToolsAdminApiControllerBase
{
    private readonly IGoogleOAuth2ConfigurationService _service = service;

    [HttpGet]
    public async Task<ActionResult<GetGoogleOAuth2ConfigurationResponse>> OAuth2()
    {
        GetGoogleOAuth2ConfigurationResponse response = await _service.GetOAuth2ConfigurationAsync();
        return response.ToActionResult(this);
    }
}
