/*
 * Requests a trend for one channel group within a single window, bucketed by the chosen period
 * type.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always yields exactly one entry, the window's end date.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();

    public GscPeriodType PeriodType { get; set; }

    public string ChannelGroup { get; set; }
}
