/*
 * Asks for a retention trend over one date range, grouped by the chosen period type.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetRetentionOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always one cache entry, which is null if DateRange is null.
    /// </summary>
    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange
    {
        get;
        set;
    } = new();

    public GscPeriodType PeriodType
    {
        get;
        set;
    }
}
