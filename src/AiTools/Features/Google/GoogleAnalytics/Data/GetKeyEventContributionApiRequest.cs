/*
 * Request shape for key event contribution from an analytics property, carrying one date range and
 * a result limit.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetKeyEventContributionApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Yields a single entry, the range's end date, which is null when DateRange is null.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => [this.DateRange?.EndDate];

    public DateRange DateRange { get; set; } = new ();

    public int Limit { get; set; }
}
