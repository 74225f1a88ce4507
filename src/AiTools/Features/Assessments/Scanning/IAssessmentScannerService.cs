/*
 * Declares the public scan controls: scan a site, stop a scan, check whether any run is active,
 * and read site scanner statuses, latest scans and scan errors.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;

public interface IAssessmentScannerService
{
    /// <summary>
    /// ScanSiteAsync, StopAsync and GetSiteScannerStatuses take no cancellation token, unlike the
    /// other three members.
    /// </summary>
    Task<ScanAssessmentResponse> ScanSiteAsync(ScanAssessmentSiteRequest input);
    Task<ScanAssessmentResponse> StopAsync(StopAssessmentScanInput input);
    Task<bool> HasActiveRunAsync(CancellationToken cancellationToken = default);
    Task<GetAssessmentScannerStatusesResponse> GetSiteScannerStatuses(GetAssessmentScannerStatusesRequest request);
    Task<GetLatestAssessmentScansResponse> GetLatestScansAsync(CancellationToken cancellationToken = default);
    Task<GetAssessmentScanErrorsResponse> GetScanErrorsAsync(
        GetAssessmentScanErrorsRequest request,
        CancellationToken cancellationToken = default);
}
