/*
 * Base input for the trend and distribution queries, holding the dimension, metric and period.
 * Through IValidatableObject it rejects a dimension outside DemographicDimensions.All and a metric
 * outside DemographicMetricFields.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public abstract class DemographicInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    public string Dimension { get; set; } = "age";
    public string Metric { get; set; } = "activeUsers";
    public PeriodLength Period { get; set; }

    /// <summary>
    /// The two checks are independent, so a request with a bad dimension and a bad metric gets two
    /// results, each tied to its own member name.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (!GoogleAnalyticsConstants.DemographicDimensions.All.Contains(Dimension))
        {
            yield return new ValidationResult(
                "Dimension must be one of: age, gender, language.",
                [nameof(Dimension)]);
        }

        if (!GoogleAnalyticsConstants.Metrics.DemographicMetricFields.Contains(Metric))
        {
            yield return new ValidationResult(
                "Metric is not supported for demographic reporting.",
                [nameof(Metric)]);
        }
    }
}
