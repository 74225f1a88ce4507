/*
 * Keeps the analyzer service's record of each scan run (api/ScanRun): a run is opened when a site
 * profile starts scanning, which gives it the ScanId that every page scan carries, page failures
 * are reported against that id, and the run is closed with its final counts. The latest run of a
 * profile and its paged errors are read back for the scan views. A non-success answer throws.
 */
using System.Net;
using System.Net.Http;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using Dorvatix.CMS.AiAssistant.Json;
using Dorvatix.CMS.AiAssistant.Services;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;

/// <summary>
/// Every call goes through IAnalyzerApiClient, whose response carries the status code and body;
/// bodies are read with UnifiedJsonSerializer.
/// </summary>
internal sealed class HttpAnalyzerScanRunClient(IAnalyzerApiClient analyzerApiClient) : IAnalyzerScanRunClient
{
    private const string BasePath = "api/ScanRun";

    public async Task<AnalyzerScanRun> StartAsync(AssessmentScanStatus status, CancellationToken cancellationToken = default)
    {
        var response = await analyzerApiClient.SendAsync(HttpMethod.Post, BasePath, CreateRun(status), cancellationToken: cancellationToken);
        // A failing status code throws before the body is read, so the caller gets no run back.
        response.EnsureSuccessStatusCode();
        return UnifiedJsonSerializer.Deserialize<AnalyzerScanRun>(response.Body);
    }

    public async Task<AnalyzerScanRun> GetLatestAsync(Guid siteProfileId, CancellationToken cancellationToken = default)
    {
        var response = await analyzerApiClient.SendAsync(HttpMethod.Get, $"{BasePath}/latest?siteProfileId={siteProfileId:D}", cancellationToken: cancellationToken);
        // A 404 means the analyzer has no run for this profile yet, and the call returns null
        // instead of throwing. Any other failure throws.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return UnifiedJsonSerializer.Deserialize<AnalyzerScanRun>(response.Body);
    }

    public async Task<AnalyzerScanErrorPage> GetErrorsAsync(GetAssessmentScanErrorsRequest request, CancellationToken cancellationToken = default)
    {
        // The profile id is written in "D" format (hyphenated, no braces). Page number and size
        // below 1 are raised to 1, so pageNumber=0 and pageSize=-5 both become 1; no upper bound
        // is applied.
        var path = $"{BasePath}/errors?siteProfileId={request.SiteProfileId:D}&pageNumber={Math.Max(1, request.PageNumber)}&pageSize={Math.Max(1, request.PageSize)}";
        var response = await analyzerApiClient.SendAsync(HttpMethod.Get, path, cancellationToken: cancellationToken);
        // A 404 gives null here too, as in GetLatestAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        response.EnsureSuccessStatusCode();
        return UnifiedJsonSerializer.Deserialize<AnalyzerScanErrorPage>(response.Body);
    }

    public async Task FinishAsync(AssessmentScanStatus status, CancellationToken cancellationToken = default)
    {
        // The ScanId is escaped because it sits in the path. The body repeats the whole run with
        // its final counts and completion time.
        var response = await analyzerApiClient.SendAsync(HttpMethod.Post, $"{BasePath}/{Uri.EscapeDataString(status.ScanId)}/finish", CreateRun(status), cancellationToken: cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    public async Task ReportErrorAsync(string scanId, AnalyzerScanError error, CancellationToken cancellationToken = default)
    {
        // Errors are posted one at a time against the run's ScanId. A failure throws here; the
        // scanner logs it and goes on.
        var response = await analyzerApiClient.SendAsync(HttpMethod.Post, $"{BasePath}/{Uri.EscapeDataString(scanId)}/errors", error, cancellationToken: cancellationToken);
        response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Maps the scanner status to the analyzer's record: the keys of the type dictionary become the
    /// type list, and the run status is sent by name.
    /// </summary>
    private static AnalyzerScanRun CreateRun(AssessmentScanStatus status) => new()
    {
        ScanId = status.ScanId,
        RunId = status.RunId,
        SiteProfileId = status.SiteProfileId,
        SiteDefinitionId = status.SiteId,
        SiteName = status.SiteName,
        Language = status.Language,
        AssessmentTypes = [.. status.AssessmentTypes.Keys],
        Status = status.Status.ToString(),
        StartedAtUtc = status.Started?.ToUniversalTime(),
        CompletedAtUtc = status.Completed?.ToUniversalTime(),
        TotalItems = status.TotalItems,
        TotalScannedItems = status.TotalScannedItems,
        TotalSuccess = status.TotalSuccess,
        TotalSkipped = status.TotalSkipped,
        TotalErrors = status.TotalScannedItems - status.TotalSuccess - status.TotalSkipped
    };
}
