/*
 * Overview metrics tagged with the name of the date range they cover.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GeographicLocationDetailOverviewApiItem : TrafficOverviewMetricsApiModel
{
    public string DateRangeName { get; set; } = string.Empty;
}
