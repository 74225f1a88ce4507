/*
 * Requests a demographic trend over one date range, split by Dimension and by PeriodType periods.
 * It is measured by Metric, which is active users unless set.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetDemographicTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new();
    public GscPeriodType PeriodType { get; set; }
    public string Dimension { get; set; } = string.Empty;
    public string Metric { get; set; } = "activeUsers";
    public int Limit { get; set; }

    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];
}
