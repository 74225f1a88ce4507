/*
 * Requests a traffic source overview for one channel group, compared across several windows.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string?> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];
    public IEnumerable<DateRange> DateRanges { get; set; } = [];

    /// <summary>
    /// Has no initializer, so this is null unless the caller supplies a group.
    /// </summary>
    public string ChannelGroup { get; set; }
}
