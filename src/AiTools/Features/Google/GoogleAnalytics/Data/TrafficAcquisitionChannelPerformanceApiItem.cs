/*
 * Adds a channel group name to the shared performance metrics, so per-channel rows and the totals
 * have one shape.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionChannelPerformanceApiItem : TrafficAcquisitionPerformanceMetricsApiItem
{
    public string ChannelGroup { get; set; }

    public TrafficAcquisitionChannelPerformanceApiItem()
    {
        ChannelGroup = string.Empty;
    }
}
