/*
 * One device category and its decimal metric values keyed by string, both defaulting to empty.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record SocialTrafficByDeviceApiItem
{
	public string DeviceCategory { get; set; } = string.Empty;
	public IReadOnlyDictionary<string, decimal> Values { get; set; } = new Dictionary<string, decimal>();
}
