/*
 * The HTTP face of IAssessmentScannerService, which had none: start a site assessment scan, stop
 * a run, and read the scanner statuses, the latest analyzer runs and a profile's scan errors. A
 * refused licence or an unknown scan comes back through AiToolsHandleException as a 400.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;

[AiToolsHandleException]
public class AssessmentScannerController(IAssessmentScannerService service) : AiToolsApiControllerBase
{
    [HttpPost]
    public async Task<ActionResult<ScanAssessmentResponse>> Scan([FromBody] ScanAssessmentSiteRequest request)
        => (ActionResult<ScanAssessmentResponse>)(await service.ScanSiteAsync(request)).ToActionResult<ScanAssessmentModel>(this);

    [HttpPut]
    public async Task<ActionResult<ScanAssessmentResponse>> Stop([FromBody] StopAssessmentScanInput input)
        => (ActionResult<ScanAssessmentResponse>)(await service.StopAsync(input)).ToActionResult<ScanAssessmentModel>(this);

    [HttpGet]
    public async Task<ActionResult<GetAssessmentScannerStatusesResponse>> Status([FromQuery] GetAssessmentScannerStatusesRequest request)
        => (ActionResult<GetAssessmentScannerStatusesResponse>)(await service.GetSiteScannerStatuses(request)).ToActionResult<AssessmentScanStatus>(this);

    [HttpGet]
    public async Task<ActionResult<GetLatestAssessmentScansResponse>> LatestScans(CancellationToken cancellationToken)
        => (ActionResult<GetLatestAssessmentScansResponse>)(await service.GetLatestScansAsync(cancellationToken)).ToActionResult<AnalyzerScanRun>(this);

    [HttpGet]
    public async Task<ActionResult<GetAssessmentScanErrorsResponse>> Errors([FromQuery] GetAssessmentScanErrorsRequest request, CancellationToken cancellationToken)
        => (ActionResult<GetAssessmentScanErrorsResponse>)(await service.GetScanErrorsAsync(request, cancellationToken)).ToActionResult<AnalyzerScanError>(this);
}
