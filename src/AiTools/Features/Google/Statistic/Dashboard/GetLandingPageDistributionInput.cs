/*
 * Query input for the distribution endpoint: a period and a page limit.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.Models.Responses;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class GetLandingPageDistributionInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
    /// <summary>
    /// Accepts 1 to 100 and defaults to 5.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxLandingPageDistributionLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultLandingPageDistributionLimit;
}
