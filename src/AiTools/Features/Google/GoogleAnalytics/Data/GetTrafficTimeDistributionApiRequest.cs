/*
 * Requests how traffic spreads across times of day within one window, measuring sessions unless
 * another metric name is given.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficTimeDistributionApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();

    public string Metric { get; set; } = "sessions";
}
