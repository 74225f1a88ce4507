/*
 * Asks for social traffic over several date ranges; each range's end date, in order, becomes a
 * cache end date.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request for getting social media traffic data
/// </summary>
public record GetSocialTrafficApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

    public IEnumerable<DateRange> DateRanges { get; set; } = [];
}
