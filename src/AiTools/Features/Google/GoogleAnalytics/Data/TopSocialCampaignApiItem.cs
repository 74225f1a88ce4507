/*
 * One campaign row pairs campaign and source strings with decimal metric values keyed by string,
 * all defaulting to empty.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TopSocialCampaignApiItem
{
	public string Campaign { get; set; } = string.Empty;
	public string Source { get; set; } = string.Empty;
	public IReadOnlyDictionary<string, decimal> Values { get; set; } = new Dictionary<string, decimal>();
}
