/*
 * Landing page overview rows, returned together with a single currency code for the whole result.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetLandingPageOverviewApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;
    public IEnumerable<LandingPageOverviewApiItem> Items { get; set; } = [];
}
