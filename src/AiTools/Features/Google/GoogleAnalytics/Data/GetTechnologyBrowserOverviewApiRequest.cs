/*
 * Request for a browser overview over one or more periods.
 */
using System.Text.Json.Serialization;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyBrowserOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    [JsonIgnore]
    public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

    public IEnumerable<DateRange> DateRanges { get; set; } = Array.Empty<DateRange>();
}
