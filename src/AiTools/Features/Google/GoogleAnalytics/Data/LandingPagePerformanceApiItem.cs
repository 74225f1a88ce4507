/*
 * Adds a landing page to the inherited traffic performance metrics, defaulting it to an empty
 * string.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record LandingPagePerformanceApiItem : TrafficPerformanceMetricsApiModel
{
	public LandingPagePerformanceApiItem() : base()
	{
		LandingPage = string.Empty;
	}
	public string LandingPage { get; set; }
}
