/*
 * One page of landing pages with their performance metrics. RowCount is the count of all matching
 * rows and TotalSessions the sessions total over them.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetLandingPagePerformanceApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<LandingPagePerformanceApiItem> Items { get; set; } = [];
    public int RowCount { get; set; }
    public int TotalSessions { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
}
