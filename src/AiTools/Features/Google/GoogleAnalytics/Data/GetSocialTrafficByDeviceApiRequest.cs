/*
 * Holds the reporting period for a device breakdown of social traffic, and uses the period's end
 * date as the cache key.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request model for getting social traffic device breakdown
/// </summary>
public record GetSocialTrafficByDeviceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string>? CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();
}
