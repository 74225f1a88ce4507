/*
 * Page-view results for one range: a row count and rows, empty rather than null by default.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageViewsApiResults : GoogleAnalyticsDataApiResults
{
    public int RowCount { get; set; }
    public IEnumerable<PageViewsModel> Rows { get; set; } = [];
}
