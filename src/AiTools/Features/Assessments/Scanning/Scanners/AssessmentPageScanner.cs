/*
 * Defines one scanner per assessment type over a shared client that can scan a page for several
 * types in one call. Each concrete scanner asks the client for a single-type batch with its own
 * type and picks its entry out of the returned dictionary. All four scanners therefore share one
 * request path and differ only in the type they report.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

public interface IAssessmentPageScanner
{
    AssessmentType AssessmentType { get; }

    Task<AssessmentPageScanResult> ScanAsync(
        AssessmentPageScanContext context,
        CancellationToken cancellationToken = default);
}

/// <summary>
/// Returns one result per requested type, keyed by that type.
/// </summary>
internal interface IAssessmentPageScannerClient
{
    Task<IReadOnlyDictionary<AssessmentType, AssessmentPageScanResult>> ScanAsync(
        IReadOnlyCollection<AssessmentType> assessmentTypes,
        AssessmentPageScanContext context,
        CancellationToken cancellationToken = default);
}

internal interface IAnalyzerServicePageScanner : IAssessmentPageScanner;

/// <summary>
/// Subclasses supply only AssessmentType, and scanning always goes through the injected client.
/// </summary>
internal abstract class AnalyzerServicePageScanner : IAnalyzerServicePageScanner
{
    private readonly IAssessmentPageScannerClient _scannerClient;

    protected AnalyzerServicePageScanner(IAssessmentPageScannerClient scannerClient)
    {
        _scannerClient = scannerClient;
    }

    public abstract AssessmentType AssessmentType { get; }

    public async Task<AssessmentPageScanResult> ScanAsync(
        AssessmentPageScanContext context,
        CancellationToken cancellationToken = default)
    {
        var results = await _scannerClient.ScanAsync(
            [AssessmentType],
            context,
            cancellationToken);

        // A missing key becomes a failed result rather than an exception, so callers always get a
        // result object.
        return results.TryGetValue(AssessmentType, out var result)
            ? result
            : AssessmentPageScanResult.Failed($"Analyzer Service returned no result for assessment type {AssessmentType}.");
    }
}

/// <summary>
/// The registry rejects two scanners with the same type, so each of these may be registered at most
/// once.
/// </summary>
internal sealed class SeoPageScanner(IAssessmentPageScannerClient scannerClient) : AnalyzerServicePageScanner(scannerClient)
{
    public override AssessmentType AssessmentType => AssessmentType.Seo;
}

internal sealed class AccessibilityPageScanner(IAssessmentPageScannerClient scannerClient) : AnalyzerServicePageScanner(scannerClient)
{
    public override AssessmentType AssessmentType => AssessmentType.Accessibility;
}

internal sealed class PerformancePageScanner(IAssessmentPageScannerClient scannerClient) : AnalyzerServicePageScanner(scannerClient)
{
    public override AssessmentType AssessmentType => AssessmentType.Performance;
}

internal sealed class SecurityPageScanner(IAssessmentPageScannerClient scannerClient) : AnalyzerServicePageScanner(scannerClient)
{
    public override AssessmentType AssessmentType => AssessmentType.Security;
}
