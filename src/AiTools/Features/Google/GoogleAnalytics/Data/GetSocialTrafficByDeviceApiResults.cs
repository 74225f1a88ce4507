/*
 * Social traffic by device result: a currency code plus device rows, each empty until set.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetSocialTrafficByDeviceApiResults : GoogleAnalyticsDataApiResults
{
	public string CurrencyCode { get; set; } = string.Empty;

	public IEnumerable<SocialTrafficByDeviceApiItem> Devices { get; set; } = [];
}
