/*
 * Landing page overview metrics for one named date range ("current" or "previous").
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record LandingPageOverviewApiItem : TrafficOverviewMetricsApiModel
{
    public string DateRangeName { get; set; } = string.Empty;
}
