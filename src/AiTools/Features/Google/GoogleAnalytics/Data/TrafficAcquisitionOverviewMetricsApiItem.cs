/*
 * Inherits the overview metrics unchanged, giving acquisition overviews their own type.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionOverviewMetricsApiItem : TrafficOverviewMetricsApiModel
{
}
