/*
 * Query input for first-user sources, adding a reporting period to the shared dashboard input.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetFirstUserSourcesInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}
