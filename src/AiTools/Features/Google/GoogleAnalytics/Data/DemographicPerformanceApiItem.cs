/*
 * Inherited traffic performance metrics for a single value of a dimension.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record DemographicPerformanceApiItem : TrafficPerformanceMetricsApiModel
{
    public string DimensionValue { get; set; } = string.Empty;
}
