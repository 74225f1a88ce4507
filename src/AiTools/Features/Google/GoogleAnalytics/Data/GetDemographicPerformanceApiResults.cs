/*
 * Traffic performance for each value of one dimension, with the overall active-user count and a
 * currency code for its figures.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetDemographicPerformanceApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    public string Dimension { get; set; } = string.Empty;
    public int TotalActiveUsers { get; set; }
    public IEnumerable<DemographicPerformanceApiItem> Items { get; set; } = Array.Empty<DemographicPerformanceApiItem>();
}
