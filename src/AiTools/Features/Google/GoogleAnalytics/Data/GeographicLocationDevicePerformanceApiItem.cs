/*
 * One device category and its active-user count; the category defaults to an empty string, not
 * null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GeographicLocationDevicePerformanceApiItem
{
	public GeographicLocationDevicePerformanceApiItem() : base() => DeviceCategory = string.Empty;
	public string DeviceCategory { get; set; }
	public int ActiveUsers { get; set; }
}
