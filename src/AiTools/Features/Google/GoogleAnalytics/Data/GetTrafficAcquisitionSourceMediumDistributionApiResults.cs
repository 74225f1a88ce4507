/*
 * Session share by source and medium: a session total plus items that each hold one source, medium
 * and session count.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionSourceMediumDistributionApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>
    /// Stays zero unless set, because the constructor fills only Items.
    /// </summary>
    public int TotalSessions { get; set; }

    public IEnumerable<TrafficAcquisitionSourceMediumDistributionApiItem> Items { get; set; }

    public GetTrafficAcquisitionSourceMediumDistributionApiResults()
    {
        Items = Array.Empty<TrafficAcquisitionSourceMediumDistributionApiItem>();
    }
}
