/*
 * Traffic-source query input that adds a period and a row limit to the shared dashboard input.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetTrafficSourcesInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Validation rejects limits outside 1 to 100, and an omitted limit stays at 5.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxTrafficSourcesLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultTrafficSourcesLimit;
}
