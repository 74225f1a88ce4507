/*
 * Holds a per-minute trend result whose Items list starts empty rather than null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageRealtimeTrendApiResults : GoogleAnalyticsDataApiResults {
    public IEnumerable<PageRealtimeTrendApiItem> Items { get; set; } = [];
}
