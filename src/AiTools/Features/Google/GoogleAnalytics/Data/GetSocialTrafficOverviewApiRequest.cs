/*
 * Asks for a social traffic overview over several date ranges. Each range yields its end date as a
 * cache end date, and null ranges yield none.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request for getting social media traffic overview data
/// </summary>
public record GetSocialTrafficOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

    public IEnumerable<DateRange> DateRanges { get; set; } = [];
}
