/*
 * Trend query input, which inherits the dimension and metric checks; Limit runs 1–100 and defaults
 * to 5.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicTrendInput : DemographicInput
{
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxDemographicTrendLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultDemographicTrendLimit;
}
