/*
 * Holds the period, grouping type, chosen metrics and row limit for a social traffic trend report.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetSocialTrafficTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string>? CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();

    public GscPeriodType PeriodType { get; set; }
    /// <summary>
    /// Metrics defaults to an empty collection, but the property is nullable, so callers can still
    /// pass null.
    /// </summary>
    public IEnumerable<string>? Metrics { get; set; } = [];
    public int? Limit { get; set; }
}
