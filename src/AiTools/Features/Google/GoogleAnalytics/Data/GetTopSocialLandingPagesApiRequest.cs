/*
 * Holds the reporting period and row limit for a top social landing pages report.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request model for getting top social landing pages
/// </summary>
public record GetTopSocialLandingPagesApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string>? CacheEndDates => [DateRange?.EndDate];

    /// <summary>
    /// Because DateRange starts as a new instance, CacheEndDates can read an end date even when the
    /// caller sets no period.
    /// </summary>
    public DateRange DateRange { get; set; } = new();

    /// <summary>
    /// Maximum number of landing pages to return
    /// </summary>
    public int Limit { get; set; }
}
