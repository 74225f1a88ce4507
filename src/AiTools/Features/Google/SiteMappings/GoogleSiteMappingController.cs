/*
 * Exposes the admin endpoints that link a site to its search console, analytics or advertising
 * account, or unlink it. Every action is a thin pass-through: it carries the same validation and
 * exception-handling filter attributes, lets the mapping service do the work, and turns the
 * service response into an HTTP result with ToActionResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.SiteMappings;

/// <summary>
/// Derives from the admin API base, while the filter controller uses the general API base.
/// </summary>
public class GoogleSiteMappingController : AiToolsAdminApiControllerBase
{
    private ISiteMappingService _service;

    public GoogleSiteMappingController(ISiteMappingService service)
    {
        _service = service;
    }

    [HttpGet]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<ListSiteMappingsResponse>> List(CancellationToken cancellationToken)
    {
        return (await _service.ListSiteMappingsAsync(cancellationToken)).ToActionResult(this);
    }

    [HttpPost]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<UpdateSiteMappingResponse>> UpdateGsc([FromBody] UpdateGscMappingInput input, CancellationToken cancellationToken)
    {
        // Each update action takes its own input type for the service; apart from that the three
        // update actions are the same.
        return (await _service.UpdateGscMappingAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpPost]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<UpdateSiteMappingResponse>> UpdateGa([FromBody] UpdateGaMappingInput input, CancellationToken cancellationToken)
    {
        return (await _service.UpdateGaMappingAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpPost]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<UpdateSiteMappingResponse>> UpdateGoogleAds([FromBody] UpdateGoogleAdsMappingInput input, CancellationToken cancellationToken)
    {
        return (await _service.UpdateGoogleAdsMappingAsync(input, cancellationToken)).ToActionResult(this);
    }

    [HttpPost]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<DisconnectSiteMappingResponse>> DisconnectGsc([FromBody] DisconnectSiteMappingInput input, CancellationToken cancellationToken)
    {
        // The three disconnect actions share one input shape and differ only in the ServiceType
        // they pass; SiteDefinitionId must be set, because reading Value of an empty id throws
        // before the service is reached.
        return (await _service.DisconnectAsync(input.SiteDefinitionId!.Value, ServiceType.GoogleSearchConsole, cancellationToken)).ToActionResult(this);
    }

    [HttpPost]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<DisconnectSiteMappingResponse>> DisconnectGa([FromBody] DisconnectSiteMappingInput input, CancellationToken cancellationToken)
    {
        return (await _service.DisconnectAsync(input.SiteDefinitionId!.Value, ServiceType.GoogleAnalytics, cancellationToken)).ToActionResult(this);
    }

    [HttpPost]
    [AiToolsValidateInput]
    [AiToolsHandleException]
    public async Task<ActionResult<DisconnectSiteMappingResponse>> DisconnectGoogleAds([FromBody] DisconnectSiteMappingInput input, CancellationToken cancellationToken)
    {
        return (await _service.DisconnectAsync(input.SiteDefinitionId!.Value, ServiceType.GoogleAds, cancellationToken)).ToActionResult(this);
    }
}
