/*
 * The device categories with their metrics for one named date range ("current" or "previous").
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TechnologyDeviceOverviewApiItem
{
    public string DateRangeName { get; set; } = string.Empty;
    public IEnumerable<TechnologyDeviceMetricsApiItem> Devices { get; set; } = [];
}
