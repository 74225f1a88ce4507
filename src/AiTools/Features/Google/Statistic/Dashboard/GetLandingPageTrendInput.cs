/*
 * Query input for the trend endpoint: a period, the metric that selects and charts the top pages,
 * and how many pages to return.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class GetLandingPageTrendInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    public PeriodLength Period { get; set; }
    public string Metric { get; set; } = "sessions";
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxLandingPageTrendLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultLandingPageTrendLimit;
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // A null, empty or whitespace Metric fails the first test and skips the lookup; any other
        // value must be found in TrafficAcquisitionMetricFields.
        if (string.IsNullOrWhiteSpace(Metric) || !GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields.Contains(Metric))
        {
            yield return new ValidationResult(
                $"Unsupported landing page trend metric: {Metric}",
                new[] { nameof(Metric) });
        }
    }
}
