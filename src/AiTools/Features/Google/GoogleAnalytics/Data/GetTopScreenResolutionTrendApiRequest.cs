/*
 * Sessions per period for one screen resolution over a single date range.
 */
using System.Text.Json.Serialization;
using Google.Analytics.Data.V1Beta;

using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTopScreenResolutionTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    [JsonIgnore]
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new DateRange();
    public GscPeriodType PeriodType { get; set; }
    public string Resolution { get; set; } = string.Empty;
}
