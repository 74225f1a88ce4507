/*
 * Carries a currency code, a total active-user count and per-device items; the constructor starts
 * the code and the item list empty, not null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGeographicLocationDevicePerformanceApiResults : GoogleAnalyticsDataApiResults
{
	public string CurrencyCode { get; set; }
	public int TotalActiveUsers { get; set; }
	public IEnumerable<GeographicLocationDevicePerformanceApiItem> Items { get; set; }

	public GetGeographicLocationDevicePerformanceApiResults()
	{
		CurrencyCode = string.Empty;
		Items = [];
	}
}
