/*
 * Overview metrics for demographics, with the same members as TrafficOverviewMetricsModel.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicOverviewMetricsModel : TrafficOverviewMetricsModel
{
}
