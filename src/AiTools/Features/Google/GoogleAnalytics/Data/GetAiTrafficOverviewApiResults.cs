/*
 * The AI traffic overview result holds metrics grouped per date range, plus the currency code for
 * their money figures.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficOverviewApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>
    /// Starts as an empty string and an empty array, so an unset result reads as empty rather than
    /// null.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;
    public IEnumerable<AiTrafficOverviewMetricsApiItem> MetricsByDateRange { get; set; } =
        Array.Empty<AiTrafficOverviewMetricsApiItem>();
}
