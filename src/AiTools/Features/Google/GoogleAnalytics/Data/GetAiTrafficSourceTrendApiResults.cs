/*
 * The result for AI traffic per source over time; Items starts as an empty array rather than null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetAiTrafficSourceTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<AiTrafficSourceTrendApiItem> Items { get; set; } = Array.Empty<AiTrafficSourceTrendApiItem>();
}
