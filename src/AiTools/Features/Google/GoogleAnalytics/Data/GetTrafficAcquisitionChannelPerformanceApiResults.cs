/*
 * Channel performance results: a currency code, a row count, a Total that uses the same metrics
 * record the per-channel items inherit, and those items.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionChannelPerformanceApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; }

    public int RowCount { get; set; }

    public TrafficAcquisitionPerformanceMetricsApiItem Total { get; set; }

    public IEnumerable<TrafficAcquisitionChannelPerformanceApiItem> Items { get; set; }

    /// <summary>
    /// Total starts as a real object, so its metrics can be read before any rows are filled in.
    /// </summary>
    public GetTrafficAcquisitionChannelPerformanceApiResults()
    {
        CurrencyCode = string.Empty;
        Total = new TrafficAcquisitionPerformanceMetricsApiItem();
        Items = Array.Empty<TrafficAcquisitionChannelPerformanceApiItem>();
    }
}
