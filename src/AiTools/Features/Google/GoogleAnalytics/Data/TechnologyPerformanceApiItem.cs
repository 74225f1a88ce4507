/*
 * One row of the technology performance report: the dimension value (a browser, an operating
 * system or a screen resolution) with the shared traffic performance metrics.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TechnologyPerformanceApiItem : TrafficPerformanceMetricsApiModel
{
    public string Value { get; set; } = string.Empty;
}
