/*
 * Campaign trend request for one date range and a PeriodType.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetCampaignKpisTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always holds exactly one entry, which is null when DateRange has been set to null.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[]
    {
        DateRange?.EndDate
    };

    public DateRange DateRange { get; set; } = new DateRange();

    public GscPeriodType PeriodType { get; set; }
}
