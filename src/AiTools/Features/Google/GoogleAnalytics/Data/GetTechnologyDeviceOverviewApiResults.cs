/*
 * Device overview: one item per requested date range plus the per-period device trend.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyDeviceOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    public IEnumerable<TechnologyDeviceOverviewApiItem> Items { get; set; } = [];
    public IEnumerable<TechnologyDeviceOverviewTrendApiItem> Trend { get; set; } = [];
}
