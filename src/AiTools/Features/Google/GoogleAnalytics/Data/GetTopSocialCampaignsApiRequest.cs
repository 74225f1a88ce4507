/*
 * Holds the reporting period for the top social campaigns report.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Request model for getting top social campaigns
/// </summary>
public record GetTopSocialCampaignsApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// If DateRange is set to null, this yields one null entry rather than an empty collection.
    /// </summary>
    public override IEnumerable<string>? CacheEndDates => [DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new();
}
