/*
 * Serves a GET endpoint that lists the countries of an analytics property. The property id and
 * e-mail are bound from the query string into the request, which the action hands with the
 * cancellation token to the injected service. The service result is then turned into the HTTP
 * response, with the input-validation and exception-handling filter attributes applied to the
 * action.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Security.Principal;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public class GoogleAnalyticsDataController : AiToolsAdminApiControllerBase
{
    private IGoogleAnalyticsDataService _service;

    public GoogleAnalyticsDataController(IGoogleAnalyticsDataService service)
    {
        _service = service;
    }

    [Filters.AiToolsValidateInput]
    [Filters.AiToolsHandleException]
    [HttpGet]
    public async Task<ActionResult<ListGoogleAnalyticsPropertyCountriesResponse>> ListPropertyCountries([FromQuery] ListGoogleAnalyticsPropertyCountriesRequest request, CancellationToken cancellationToken)
    {
        var google = await _service.ListPropertyCountriesAsync(request, cancellationToken);
        // The controller itself is passed in, so the conversion can build the response through it.
        var result = google.ToActionResult(this);

        return result;
    }
}
