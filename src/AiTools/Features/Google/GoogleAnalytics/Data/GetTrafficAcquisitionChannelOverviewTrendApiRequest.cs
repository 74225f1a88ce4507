/*
 * Requests a per-channel trend within one window, bucketed by period and measured by one metric.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionChannelOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always yields exactly one entry, the window's end date.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();

    public GscPeriodType PeriodType { get; set; }

    public string Metric { get; set; } = "sessions";

    /// <summary>
    /// Starts at 5 unless the caller sets another count.
    /// </summary>
    public int Limit { get; set; } = 5;
}
