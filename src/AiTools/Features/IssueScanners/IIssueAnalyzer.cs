/*
 * Runs issue analysis against a shared IssueScannerContext. Results are written into that context
 * instead of being returned, so callers read them from the same context after awaiting either
 * method.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners;

internal interface IIssueAnalyzer
{
    /// <summary>
    /// Analyzes the provided issue scanner context and records issue results in the context.
    /// </summary>
    Task AnalyzeAsync(IssueScannerContext context, CancellationToken cancellationToken = default);

    /// <summary>
    /// Analyzes external issue scanner providers and records issue results in the provided context.
    /// </summary>
    Task AnalyzeExternalAsync(IssueScannerContext context, CancellationToken cancellationToken = default);
}
