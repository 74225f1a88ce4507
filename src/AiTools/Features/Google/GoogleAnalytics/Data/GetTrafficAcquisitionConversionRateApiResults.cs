/*
 * Wraps conversion-rate rows for traffic channels alongside the shared Google Analytics result
 * fields.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionConversionRateApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<TrafficAcquisitionConversionRateApiItem> Items { get; set; } = [];
}
