/*
 * Request for a device overview over several periods plus a trend period, whose end dates together
 * key the cache.
 */
using System.Text.Json.Serialization;
using Google.Analytics.Data.V1Beta;

using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyDeviceOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    [JsonIgnore]
    public override IEnumerable<string> CacheEndDates => (DateRanges?.Select(dateRange => dateRange?.EndDate) ?? []).Concat([TrendDateRange?.EndDate]);

    public IEnumerable<DateRange> DateRanges { get; set; } = Array.Empty<DateRange>();
    public DateRange TrendDateRange { get; set; } = new DateRange();
    public GscPeriodType PeriodType { get; set; }
}
