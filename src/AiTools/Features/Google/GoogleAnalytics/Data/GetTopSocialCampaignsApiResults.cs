/*
 * Top social campaigns result: a currency code plus campaign rows, each empty until set.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTopSocialCampaignsApiResults : GoogleAnalyticsDataApiResults
{
	public string CurrencyCode { get; set; } = string.Empty;

	public IEnumerable<TopSocialCampaignApiItem> Campaigns { get; set; } = [];
}
