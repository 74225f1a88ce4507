/*
 * Performance metrics for one dimension value, plus its non-nullable active-user share.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class DemographicPerformanceItemModel : TrafficPerformanceMetricsModel
{
    public string DimensionValue { get; set; } = string.Empty;
    public decimal ActiveUsersPercentage { get; set; }
}
