/*
 * Describes a request for one location's detail overview with period comparison. It holds several
 * date ranges for the current and comparison periods, a separate trend range, a period type, and
 * the location scope as a level, a value or a hierarchy path. The cache end dates gather the end
 * of every comparison range, followed by the end of the trend range.
 */
using System.Collections.Generic;
using System.Linq;
using Google.Analytics.Data.V1Beta;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// API request for geographic location detail overview with period comparison
/// </summary>
public record GetGeographicLocationDetailOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Spreads each range's EndDate in order, then appends the trend end, so two ranges plus a
    /// trend range give three entries with the trend last. A null DateRanges adds nothing through
    /// the ?? [] fallback, while null ranges or a null TrendDateRange each add a null entry.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => [..DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [], TrendDateRange?.EndDate];

    /// <summary>
    /// Date ranges for current and comparison periods
    /// </summary>
    public IEnumerable<DateRange> DateRanges { get; set; } = [];
    
    /// <summary>
    /// Range of the trend report
    /// </summary>
    public DateRange TrendDateRange { get; set; } = new();

    /// <summary>
    /// Period type for comparison (day, week, month, year)
    /// </summary>
    public GscPeriodType PeriodType { get; set; }

    /// <summary>
    /// Geographic scope level: continent, country, region, city
    /// </summary>
    public string LocationScopeLevel { get; set; } = "country";

    /// <summary>
    /// Specific geographic scope value (e.g., "United States", "California")
    /// </summary>
    public string LocationScopeValue { get; set; } = string.Empty;

    /// <summary>
    /// Hierarchy path for recursive filtering (e.g., "continent:amer->region:noram->country:us")
    /// </summary>
    public string LocationScopePath { get; set; }
}
