/*
 * Top search engines request for one date range plus a Limit.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTopSearchEnginesApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always one entry, which is null when DateRange is null.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[]
    {
        DateRange?.EndDate
    };

    public DateRange DateRange { get; set; } = new DateRange();

    public int Limit { get; set; }
}
