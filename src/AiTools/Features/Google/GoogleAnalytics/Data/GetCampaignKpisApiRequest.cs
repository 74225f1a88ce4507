/*
 * Campaign figures request that covers several date ranges at once.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetCampaignKpisApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// A null DateRanges gives an empty sequence, and a null range inside it contributes a null end
    /// date.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => DateRanges?
        .Select(dateRange => dateRange?.EndDate) ?? Array.Empty<string>();

    public IEnumerable<DateRange> DateRanges { get; set; } = Array.Empty<DateRange>();
}
