/*
 * Holds the settings for a geographic distribution request: a date range, a level and a metric
 * that default to "continent" and "activeUsers", and an optional parent scope. That scope is given
 * either as a level and value pair or as an arrow-joined hierarchy path. Only the end date of the
 * single range is reported for caching.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// API request for geographic distribution analysis - maps regional content performance.
/// </summary>
public record GetGeographicDistributionApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always a single entry, and a null DateRange yields one null entry instead of an empty
    /// sequence.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };

    /// <summary>
    /// Date range for analysis
    /// </summary>
    public DateRange DateRange { get; set; } = new();

    /// <summary>
    /// Geographic level: continent, region, country, city, city_name
    /// </summary>
    public string Level { get; set; } = "continent";

    /// <summary>
    /// Primary metric to analyze: user, sessions, pageviews, engagement
    /// </summary>
    public string Metric { get; set; } = "activeUsers";

    /// <summary>
    /// Optional parent scope for hierarchical analysis
    /// </summary>
    public string ParentScopeLevel { get; set; }
    /// <summary>
    /// Pairs with ParentScopeLevel above and has no default, so it stays null, like
    /// ParentScopePath, unless the caller sets it.
    /// </summary>
    public string ParentScopeValue { get; set; }
    
    /// <summary>
    /// Hierarchy path for recursive filtering (e.g., "continent:amer->region:noram->country:us")
    /// </summary>
    public string ParentScopePath { get; set; }
}
