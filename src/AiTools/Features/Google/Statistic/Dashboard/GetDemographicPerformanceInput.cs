/*
 * Performance query input, which checks only Dimension against DemographicDimensions.All. It does
 * not derive from DemographicInput, so it has no Metric property and no metric check.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetDemographicPerformanceInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    /// <summary>
    /// The default of 20 is also the upper bound, so leaving Limit out asks for the largest allowed
    /// count.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxDemographicPerformanceLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultDemographicPerformanceLimit;

    public string Dimension { get; set; } = "age";
    public PeriodLength Period { get; set; }

    /// <summary>
    /// This repeats the dimension rule of DemographicInput.Validate, so a change to that rule must
    /// be made in both places.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (!GoogleAnalyticsConstants.DemographicDimensions.All.Contains(Dimension))
        {
            yield return new ValidationResult(
                "Dimension must be one of: age, gender, language.",
                [nameof(Dimension)]);
        }
    }
}
