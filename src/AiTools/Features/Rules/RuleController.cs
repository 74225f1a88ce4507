/*
 * Exposes one PUT endpoint that replaces the licensed user e-mail list. The request body is
 * forwarded to the licensing service together with the configured AI assistant API key, and the
 * service's reply is reshaped into the API's standard response.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Controllers;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Dorvatix.Licensing;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Rules;

public class RuleController : AiToolsApiControllerBase
{
    readonly DorvatixOptions _options;
    readonly LicenseService _licenseService;

    public RuleController(DorvatixOptions options, LicenseService licenseService)
    {
        _options = options;
        _licenseService = licenseService;
    }

    [HttpPut]
    public async Task<ActionResult<UpdateAuthorizedEmailsResponse>> UpdateSeats([FromBody] UpdateAuthorizedEmailsRequest request)
    {
        // The rule name and the trailing false are fixed literals, so this endpoint only ever
        // updates the AuthorizedEmails rule, and the request object is sent as that rule's
        // payload.
        UpdateRuleResponse response = await _licenseService.UpdateRuleAsync(
            _options.AiAssistantOptions.ApiKey,
            "AuthorizedEmails",
            request,
            false);

        return new UpdateAuthorizedEmailsResponse
        {
            Data = response.License,
            Message = response.ErrorMessage,
            IsSuccess = response.IsValid
        }.ToActionResult(this);
    }
}
