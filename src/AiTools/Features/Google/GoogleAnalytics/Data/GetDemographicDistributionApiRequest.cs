/*
 * Request for a demographic distribution report over one date range, dimension and metric.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record GetDemographicDistributionApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// A null DateRange gives a one-item list holding null, not an empty list.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public global::Google.Analytics.Data.V1Beta.DateRange DateRange { get; set; } = new();

    public string Dimension { get; set; } = string.Empty;

    public string Metric { get; set; } = "activeUsers";

    public int Limit { get; set; }
}
