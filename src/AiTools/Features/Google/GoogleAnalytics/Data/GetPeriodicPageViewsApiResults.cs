/*
 * Results for a periodic request: a row count and per-period rows, empty rather than null by
 * default.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPeriodicPageViewsApiResults : GoogleAnalyticsDataApiResults
{
    public int RowCount { get; set; }
    public IEnumerable<PeriodicPageViewsModel> Rows { get; set; } = [];
}
