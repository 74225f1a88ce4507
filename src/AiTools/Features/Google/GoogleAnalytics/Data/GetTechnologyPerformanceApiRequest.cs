/*
 * Requests technology rows for one date range, grouped by Dimension and windowed by Offset and
 * Limit. Rows are sorted by SortBy, which defaults to sessions in descending order.
 */
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTechnologyPerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new();
    public TechnologyPerformanceDimension Dimension { get; set; }
    public int Offset { get; set; }
    public int Limit { get; set; }
    public string SortBy { get; set; } = "sessions";
    public bool SortDesc { get; set; } = true;

    public override IEnumerable<string?> CacheEndDates => [DateRange?.EndDate];
}
