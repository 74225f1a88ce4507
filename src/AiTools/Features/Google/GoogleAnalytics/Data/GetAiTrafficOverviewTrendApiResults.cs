/*
 * The AI traffic trend result is a list of trend points, and Items starts as an empty array rather
 * than null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<AiTrafficOverviewTrendApiItem> Items { get; set; } = Array.Empty<AiTrafficOverviewTrendApiItem>();
}
