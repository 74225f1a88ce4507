/*
 * One landing page row with fixed, typed metrics rather than a keyed dictionary: counts are int,
 * while rates, durations and money are decimal.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TopSocialLandingPageApiItem
{
	public string LandingPage { get; set; } = string.Empty;
	/// <summary>
	/// Every metric defaults to zero, so an unset value reads the same as a real zero.
	/// </summary>
	public int Sessions { get; set; }
	public int EngagedSessions { get; set; }
	public decimal SessionKeyEventRate { get; set; }
	public decimal AverageSessionDuration { get; set; }
	public decimal AverageEngagementTimePerSession { get; set; }
	public decimal BounceRate { get; set; }
	public int KeyEvents { get; set; }
	/// <summary>
	/// Revenue fields hold no currency of their own; CurrencyCode sits on
	/// GetTopSocialLandingPagesApiResults.
	/// </summary>
	public decimal PurchaseRevenue { get; set; }
	public decimal TotalRevenue { get; set; }
	public decimal EngagementRate { get; set; }
	public int EventCount { get; set; }
	public decimal EventValue { get; set; }
}
