/*
 * One row of the performance list: a landing page with its traffic metrics.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class LandingPagePerformanceItemModel : TrafficPerformanceMetricsModel
{
    public string LandingPage { get; set; } = string.Empty;
}
