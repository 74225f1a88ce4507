/*
 * One page of the technology performance report. RowCount is the count of all matching rows, and
 * Dimension echoes the report field the Value of each item holds.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyPerformanceApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<TechnologyPerformanceApiItem> Items { get; set; } = [];
    public int RowCount { get; set; }
    public int TotalSessions { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
    public string Dimension { get; set; } = string.Empty;
}
