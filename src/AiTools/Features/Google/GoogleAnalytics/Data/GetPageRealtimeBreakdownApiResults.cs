/*
 * Holds a breakdown result: a total count and one item per dimension value, with Items starting
 * empty rather than null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageRealtimeBreakdownApiResults : GoogleAnalyticsDataApiResults {
    public long Total { get; set; }
    public IEnumerable<PageRealtimeMetricApiItem> Items { get; set; } = [];
}
