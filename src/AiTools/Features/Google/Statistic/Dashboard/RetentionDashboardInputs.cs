/*
 * Gives each of the three retention endpoints its own input type; each one adds only a Period to
 * the shared dashboard input fields.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public abstract class RetentionDashboardInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}

public class GetRetentionOverviewInput : RetentionDashboardInput;

public class GetRetentionCohortInput : RetentionDashboardInput;

public class GetRetentionUserMixOverviewInput : RetentionDashboardInput;
