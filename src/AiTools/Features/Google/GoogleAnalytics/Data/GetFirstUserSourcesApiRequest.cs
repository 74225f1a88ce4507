/*
 * Asks for first-user source data over one date range, whose end date becomes the single cache end
 * date.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request for getting first user sources data
/// </summary>
public record GetFirstUserSourcesApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();
}
