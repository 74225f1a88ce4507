/*
 * Exposes two endpoints over IIssueScannerService. GET Status reads the site and category from the
 * query string and returns scan statuses. POST Scan takes the same fields from the JSON body and
 * starts a scan. Both map the service response to an HTTP result through ToActionResult.
 */
using System.Threading.Tasks;
using EPiServer.Shell.Web.Mvc;
using Microsoft.AspNetCore.Mvc;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

public class IssueScannerController : AiToolsApiControllerBase
{
    private IIssueScannerService _service;

    public IssueScannerController(IIssueScannerService service)
    {
        _service = service;
    }

    [HttpGet]
    public ActionResult<GetSiteScannerStatusesResponse> Status([FromQuery] GetSiteScannerStatusesRequest request)
    {
        var result = _service.GetSiteScannerStatuses(request);
        return result.ToActionResult(this);
    }

    [HttpPost]
    public async Task<ActionResult<ScanIssuesResponse>> Scan([FromBody] ScanSiteInput input)
    {
        // The request stays open until the service task finishes.
        var result = await _service.ScanSiteAsync(input);
        return result.ToActionResult(this);
    }
}
