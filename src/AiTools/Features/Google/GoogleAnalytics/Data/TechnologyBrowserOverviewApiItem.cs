/*
 * Holds one date range's browser metrics, identified by the range's name rather than by dates.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TechnologyBrowserOverviewApiItem
{
    public string DateRangeName { get; set; } = string.Empty;
    public IEnumerable<TechnologyBrowserMetricsApiItem> Browsers { get; set; } = [];
}
