/*
 * Acquisition figures for one named date range: sessions, key-event rate, active and new users,
 * key events and purchase revenue, with the name starting empty.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionConversionRateApiItem
{
	public TrafficAcquisitionConversionRateApiItem() : base()
	{
		DateRangeName = string.Empty;
	}

	public string DateRangeName { get; set; }
	public DateRange DateRange { get; set; }

	/// <summary>
	/// Any read or write of Date raises an obsolete build warning directing use of DateRange.
	/// </summary>
	[Obsolete("Use DateRange instead.")]
	public DateTime Date { get; set; }
	public int Sessions { get; set; }
	public decimal SessionKeyEventRate { get; set; }
	public int ActiveUsers { get; set; }
	public int NewUsers { get; set; }
	public int KeyEvents { get; set; }
	public decimal PurchaseRevenue { get; set; }
}
