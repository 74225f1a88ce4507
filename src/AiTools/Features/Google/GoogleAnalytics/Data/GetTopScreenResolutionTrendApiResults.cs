/*
 * Wraps a sequence of screen-resolution session items that starts empty, so callers can enumerate
 * it without a null check.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTopScreenResolutionTrendApiResults : GoogleAnalyticsDataApiResults
{
	public IEnumerable<TopScreenResolutionTrendApiItem> Items { get; set; }

	public GetTopScreenResolutionTrendApiResults()
	{
		Items = [];
	}
}
