/*
 * One social traffic trend point, holding the inherited overview metrics for a single date range.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record SocialTrafficOverviewTrendApiItem : TrafficOverviewMetricsApiModel
{
    public DateRange DateRange { get; set; }

    /// <summary>
    /// Both properties are set independently, and nothing here keeps Date in step with DateRange.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
