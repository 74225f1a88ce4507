/*
 * Describes one location and device performance query over a single window, scoped by a location
 * level, value and path.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetGeographicLocationDevicePerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always yields exactly one entry, which is null only if the range itself was set to null.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();

    public string LocationScopeLevel { get; set; } = "country";

    public string LocationScopeValue { get; set; } = string.Empty;

    public string LocationScopePath { get; set; }
}
