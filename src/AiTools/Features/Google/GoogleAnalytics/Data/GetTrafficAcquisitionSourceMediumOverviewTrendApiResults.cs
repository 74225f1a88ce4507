/*
 * Carries a source and medium session trend: a currency code plus items that each pair a date and
 * source-medium label with a session count.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionSourceMediumOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; }

    public IEnumerable<TrafficAcquisitionSourceMediumTrendApiItem> Items { get; set; }

    /// <summary>
    /// Both members start empty, so an unfilled result can be iterated without null checks.
    /// </summary>
    public GetTrafficAcquisitionSourceMediumOverviewTrendApiResults()
    {
        CurrencyCode = string.Empty;
        Items = Array.Empty<TrafficAcquisitionSourceMediumTrendApiItem>();
    }
}
