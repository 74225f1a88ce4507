/*
 * Carries landing page trend rows on top of the shared result fields.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetLandingPageOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<LandingPageOverviewTrendApiItem> Items { get; set; } = [];
}
