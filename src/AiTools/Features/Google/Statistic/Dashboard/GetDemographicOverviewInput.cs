/*
 * Overview query input: only a period, with no dimension or metric checks.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicOverviewInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}
