/*
 * Distribution query input, which inherits the dimension and metric checks; Limit runs 1–100 and
 * defaults to 6.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicDistributionInput : DemographicInput
{
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxDemographicDistributionLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultDemographicDistributionLimit;
}
