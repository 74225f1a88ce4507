/*
 * Input models for the social traffic dashboard reports, each adding a reporting period to the
 * shared dashboard input.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetSocialTrafficInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}

public class GetSocialTrafficTrendInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Defaults to sessions; Validate rejects any value that SocialTrafficMetricFields does not
    /// contain.
    /// </summary>
    public string Metric { get; set; } = "sessions";

    /// <summary>
    /// Data-annotation validation limits this to 1 through 100 inclusive; the default of 5 passes.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxSocialTrafficTrendLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultSocialTrafficTrendLimit;

    /// <summary>
    /// Yields one error bound to Metric, listing the allowed names, when Metric is blank or not
    /// listed; otherwise it yields nothing.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (string.IsNullOrWhiteSpace(Metric) || !GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields.Contains(Metric))
        {
            yield return new ValidationResult(
                $"Metric must be one of: {string.Join(", ", GoogleAnalyticsConstants.Metrics.SocialTrafficMetricFields)}.",
                [nameof(Metric)]);
        }
    }
}

public class GetSocialTrafficByNetworkInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}

public class GetTopSocialCampaignsInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}

public class GetTopSocialLandingPagesInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Same inclusive 1 through 100 bound and default of 5 as the trend input's Limit.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxTopSocialLandingPagesLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultTopSocialLandingPagesLimit;
}

public class GetSocialTrafficByDeviceInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}
