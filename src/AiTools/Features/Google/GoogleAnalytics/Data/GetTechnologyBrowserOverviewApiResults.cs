/*
 * Returns one browser breakdown per named date range, plus the report's currency code.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyBrowserOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    public IEnumerable<TechnologyBrowserOverviewApiItem> Items { get; set; } = [];
}
