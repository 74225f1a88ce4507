/*
 * Declares internal calls over the life of a scan run: starting one from a status, reading the
 * latest run for a site profile, paging its errors, reporting an error by scan id, and finishing a
 * run.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning;

internal interface IAnalyzerScanRunClient
{
    /// <summary>
    /// StartAsync and FinishAsync both take an AssessmentScanStatus, while ReportErrorAsync
    /// identifies the run by a string scan id instead.
    /// </summary>
    Task<AnalyzerScanRun> StartAsync(AssessmentScanStatus status, CancellationToken cancellationToken = default);
    Task<AnalyzerScanRun> GetLatestAsync(Guid siteProfileId, CancellationToken cancellationToken = default);
    Task<AnalyzerScanErrorPage> GetErrorsAsync(GetAssessmentScanErrorsRequest request, CancellationToken cancellationToken = default);
    Task FinishAsync(AssessmentScanStatus status, CancellationToken cancellationToken = default);
    Task ReportErrorAsync(string scanId, AnalyzerScanError error, CancellationToken cancellationToken = default);
}
