/*
 * Returns browser breakdowns as a trend, one item per date range.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyBrowserOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<TechnologyBrowserOverviewTrendApiItem> Items { get; set; } = [];
}
