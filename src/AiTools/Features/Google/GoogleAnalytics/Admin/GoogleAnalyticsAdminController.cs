/*
 * Exposes GET endpoints that list analytics accounts, properties and property data streams. Each
 * action makes one awaited call to the injected admin service with the request's cancellation
 * token. It then turns the service result into an HTTP response with ToActionResult. Requests for
 * properties and data streams are bound from the query string.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

public class GoogleAnalyticsAdminController : AiToolsAdminApiControllerBase
{
    private readonly IGoogleAnalyticsAdminService _service;

    public GoogleAnalyticsAdminController(IGoogleAnalyticsAdminService service)
    {
        _service = service;
    }

    [HttpGet]
    [AiToolsHandleException]
    public async Task<ActionResult<ListGoogleAnalyticsAccountsResponse>> ListAccounts(CancellationToken cancellationToken)
    {
        // Only the cancellation token is passed, so the account list depends on no caller input.
        var response = await _service.ListAccountsAsync(cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<ListGoogleAnalyticsPropertiesResponse>> ListProperties([FromQuery]ListGoogleAnalyticsPropertiesRequest request, CancellationToken cancellationToken)
    {
        // The token is passed on so the service can see that the HTTP request was aborted.
        var response = await _service.ListPropertiesAsync(request, cancellationToken);
        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<ListGoogleAnalyticsPropertiesResponse>> ListPropertyDataStreams([FromQuery]ListGoogleAnalyticsPropertyDataStreamsRequest request, CancellationToken cancellationToken)
    {
        var response = await _service.ListPropertyDataStreamsAsync(request, cancellationToken);
        return response.ToActionResult(this);
    }
}
