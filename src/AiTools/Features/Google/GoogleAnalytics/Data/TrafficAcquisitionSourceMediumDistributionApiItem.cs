/*
 * One source and medium pair with its session count; both strings start empty, so a new record
 * carries no null text.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionSourceMediumDistributionApiItem
{
    public string Source { get; set; }

    public string Medium { get; set; }

    public int Sessions { get; set; }

    public TrafficAcquisitionSourceMediumDistributionApiItem()
    {
        Source = string.Empty;
        Medium = string.Empty;
    }
}
