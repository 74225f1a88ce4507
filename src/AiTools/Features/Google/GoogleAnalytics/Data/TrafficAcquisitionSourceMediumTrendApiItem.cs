/*
 * One trend point: a date kept as a string, a combined source-medium label and its session count,
 * with text defaulting to empty.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionSourceMediumTrendApiItem
{
    public string Date { get; set; }

    public string SourceMedium { get; set; }

    public int SessionCount { get; set; }

    public TrafficAcquisitionSourceMediumTrendApiItem()
    {
        Date = string.Empty;
        SourceMedium = string.Empty;
    }
}
