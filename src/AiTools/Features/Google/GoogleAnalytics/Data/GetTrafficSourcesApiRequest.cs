/*
 * Asks for traffic sources over a single date range, returning at most Limit rows.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficSourcesApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new();
    public int Limit { get; set; }

    /// <summary>
    /// If DateRange was set to null, this yields a null entry instead of throwing.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];
}
