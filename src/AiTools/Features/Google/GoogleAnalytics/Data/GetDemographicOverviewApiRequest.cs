/*
 * Asks for demographic figures over several date ranges in one request.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetDemographicOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public IEnumerable<DateRange> DateRanges { get; set; } = [];

    /// <summary>
    /// A null list gives no end dates. A null range gives a null entry, so two ranges yield two
    /// entries in the same order.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];
}
