/*
 * Carries hourly traffic results for a report as a currency code plus per-hour items.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficTimeDistributionApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; }

    public IEnumerable<TrafficTimeDistributionApiItem> Items { get; set; }

    /// <summary>
    /// Empty defaults mean a freshly built instance holds no null members.
    /// </summary>
    public GetTrafficTimeDistributionApiResults()
    {
        CurrencyCode = string.Empty;
        Items = Array.Empty<TrafficTimeDistributionApiItem>();
    }
}
