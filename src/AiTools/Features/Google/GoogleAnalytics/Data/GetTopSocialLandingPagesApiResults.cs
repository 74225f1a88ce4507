/*
 * Top social landing pages result: a currency code plus landing page rows, each empty until set.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTopSocialLandingPagesApiResults : GoogleAnalyticsDataApiResults
{
	public string CurrencyCode { get; set; } = string.Empty;

	public IEnumerable<TopSocialLandingPageApiItem> LandingPages { get; set; } = [];
}
