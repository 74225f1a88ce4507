/*
 * Campaign sessions trend request made of one date range, a PeriodType and a Limit.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetCampaignSessionsTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always holds one entry, which is null when DateRange has been set to null.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[]
    {
        DateRange?.EndDate
    };

    public DateRange DateRange { get; set; } = new DateRange();

    public GscPeriodType PeriodType { get; set; }

    public int Limit { get; set; }
}
