/*
 * Adds a location label to the shared traffic performance metrics.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GeographicLocationPerformanceApiItem : TrafficPerformanceMetricsApiModel
{
    public string Location { get; set; } = string.Empty;
}
