/*
 * Requests a traffic source trend over several windows, grouped by period and filtered by channel
 * groups.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Yields one end date per window, in order; a null list yields none, and a null window yields
    /// a null entry.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

    public IEnumerable<DateRange> DateRanges { get; set; } = [];

    public GscPeriodType PeriodType { get; set; }

    public IEnumerable<string> ChannelGroups { get; set; }
}
