namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Adds no members; it types performance models apart from overview ones.
/// </summary>
public abstract class TrafficPerformanceMetricsModel : TrafficOverviewMetricsModel;
