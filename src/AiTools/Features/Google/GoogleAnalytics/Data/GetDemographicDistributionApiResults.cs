/*
 * Distribution of one metric across the values of one dimension, with the total and the currency
 * code for its figures.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetDemographicDistributionApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    public string Dimension { get; set; } = string.Empty;
    public string Metric { get; set; } = string.Empty;
    public decimal Total { get; set; }
    /// <summary>
    /// Defaults to an empty array, so Items can be enumerated without a null check.
    /// </summary>
    public IEnumerable<DemographicDistributionApiItem> Items { get; set; } = Array.Empty<DemographicDistributionApiItem>();
}
