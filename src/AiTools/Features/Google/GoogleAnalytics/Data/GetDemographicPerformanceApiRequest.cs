/*
 * Request for a demographic performance report over one date range and dimension, with a row limit
 * that defaults to 20.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record GetDemographicPerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Caching keys off the range's end date only.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public int Limit { get; set; } = 20;

    public global::Google.Analytics.Data.V1Beta.DateRange DateRange { get; set; } = new();

    public string Dimension { get; set; } = string.Empty;
}
