/*
 * Inherits the performance metrics unchanged, giving acquisition performance rows their own type.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionPerformanceMetricsApiItem : TrafficPerformanceMetricsApiModel
{
}
