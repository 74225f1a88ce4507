/*
 * Overview metrics for one date range, labelled by the range's name.
 */
using JetBrains.Annotations;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record DemographicOverviewApiItem : TrafficOverviewMetricsApiModel
{
    public string DateRangeName { get; set; } = string.Empty;
}
