/*
 * Acquisition overview metrics labelled with a date range name, which defaults to an empty string
 * rather than null.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionOverviewApiItem : TrafficAcquisitionOverviewMetricsApiItem
{
	public TrafficAcquisitionOverviewApiItem() : base()
	{
		DateRangeName = string.Empty;
	}
	public string DateRangeName { get; set; }
}
