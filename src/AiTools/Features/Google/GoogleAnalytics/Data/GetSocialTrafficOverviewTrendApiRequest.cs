/*
 * Asks for a social traffic overview trend, split by period type, over one date range whose end
 * date is the only cache end date.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request for getting social media traffic overview trend per period
/// </summary>
public record GetSocialTrafficOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();
    public GscPeriodType PeriodType { get; set; }
}
