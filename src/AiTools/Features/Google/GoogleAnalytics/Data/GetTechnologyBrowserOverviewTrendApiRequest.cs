/*
 * Request for a browser trend over a single period, with a period type.
 */
using System.Text.Json.Serialization;
using Google.Analytics.Data.V1Beta;

using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyBrowserOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    [JsonIgnore]
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new DateRange();
    public GscPeriodType PeriodType { get; set; }
}
