/*
 * The overall acquisition trend result; Items starts as an empty array, so an unset result
 * enumerates nothing.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<TrafficAcquisitionTrendApiItem> Items { get; set; } = Array.Empty<TrafficAcquisitionTrendApiItem>();
}
