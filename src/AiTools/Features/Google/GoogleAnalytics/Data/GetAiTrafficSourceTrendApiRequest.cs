/*
 * Asks for a per-period AI traffic source trend over one date range, whose end date is the cache
 * end date.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request for getting AI traffic source trend data per period
/// </summary>
public record GetAiTrafficSourceTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();
    public GscPeriodType PeriodType { get; set; }
    /// <summary>
    /// Defaults to sessions unless the caller names another metric.
    /// </summary>
    public string Metric { get; set; } = "sessions";
    public int Limit { get; set; }
}
