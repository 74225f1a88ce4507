/*
 * Holds the reporting period for a report of social traffic by network, and keys the cache on its
 * end date.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetSocialTrafficByNetworkApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string>? CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();
}
