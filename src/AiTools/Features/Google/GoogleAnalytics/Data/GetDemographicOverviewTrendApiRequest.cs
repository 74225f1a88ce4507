/*
 * Request for a demographic overview trend over one date range, split into periods by PeriodType.
 */
using JetBrains.Annotations;
using System.Collections.Generic;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

[PublicAPI]
public record GetDemographicOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Cache end dates use only the range's end date.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public global::Google.Analytics.Data.V1Beta.DateRange DateRange { get; set; } = new();

    public Dorvatix.CMS.AiAssistant.Data.Types.GscPeriodType PeriodType { get; set; }
}
