/*
 * The AI traffic performance result lists per-source items with an optional currency code.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficSourcePerformanceApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>
    /// Declared nullable but starts as an empty string, so readers must handle both null and empty.
    /// </summary>
    public string? CurrencyCode { get; set; } = string.Empty;
    public IEnumerable<AiTrafficSourcePerformanceApiItem> Items { get; set; } =
        Array.Empty<AiTrafficSourcePerformanceApiItem>();
}
