/*
 * Source and medium performance results have the same layout as the channel version: currency
 * code, row count, a Total built on the shared metrics record, and the per-pair items.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionSourceMediumPerformanceApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; }

    /// <summary>
    /// Nothing here ties RowCount to the number of Items, so whoever fills the record must keep
    /// them in step.
    /// </summary>
    public int RowCount { get; set; }

    public TrafficAcquisitionPerformanceMetricsApiItem Total { get; set; }

    public IEnumerable<TrafficAcquisitionSourceMediumPerformanceApiItem> Items { get; set; }

    public GetTrafficAcquisitionSourceMediumPerformanceApiResults()
    {
        CurrencyCode = string.Empty;
        Total = new TrafficAcquisitionPerformanceMetricsApiItem();
        Items = Array.Empty<TrafficAcquisitionSourceMediumPerformanceApiItem>();
    }
}
