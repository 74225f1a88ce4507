/*
 * Top events request for the single page named by PagePath, over one date range.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetPageTopEventsApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public override IEnumerable<string> CacheEndDates => new[]
    {
        DateRange?.EndDate
    };

    public DateRange DateRange { get; set; } = new DateRange();

    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public string PagePath { get; set; } = string.Empty;

    public int Limit { get; set; }
}
