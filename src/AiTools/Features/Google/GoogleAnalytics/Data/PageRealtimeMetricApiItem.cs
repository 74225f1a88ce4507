/*
 * Holds one breakdown row, pairing a dimension value with its count.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record PageRealtimeMetricApiItem {
    public string DimensionValue { get; set; } = string.Empty;
    public long Value { get; set; }
}
