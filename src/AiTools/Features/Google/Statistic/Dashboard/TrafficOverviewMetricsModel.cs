/*
 * Holds the seventeen traffic figures shared by the overview and performance dashboard models:
 * counts as int, and rates, durations and revenue as decimal.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Abstract, so only concrete dashboard models are built. Both mappers set each property by hand,
/// so a property added here stays at its default until both mappers copy it.
/// </summary>
public abstract class TrafficOverviewMetricsModel
{
    public int Sessions { get; set; }
    public int TotalUsers { get; set; }
    public int ActiveUsers { get; set; }
    public int EngagedSessions { get; set; }
    public decimal SessionKeyEventRate { get; set; }
    public decimal AverageSessionDuration { get; set; }
    public decimal AverageEngagementTimePerSession { get; set; }
    public decimal BounceRate { get; set; }
    public int NewUsers { get; set; }
    public int KeyEvents { get; set; }
    public decimal PurchaseRevenue { get; set; }
    public decimal TotalRevenue { get; set; }
    public decimal EngagementRate { get; set; }
    public int EventCount { get; set; }
    public decimal EventCountPerUser { get; set; }
    public decimal UserKeyEventRate { get; set; }
    public decimal EventValue { get; set; }
}
