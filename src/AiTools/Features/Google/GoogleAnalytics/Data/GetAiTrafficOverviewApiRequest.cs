/*
 * Asks for an AI-source traffic overview over several date ranges; each range adds its end date,
 * in order, to the cache end dates.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request for getting traffic overview data for AI sources
/// </summary>
public record GetAiTrafficOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

    public IEnumerable<DateRange> DateRanges { get; set; } = [];
}
