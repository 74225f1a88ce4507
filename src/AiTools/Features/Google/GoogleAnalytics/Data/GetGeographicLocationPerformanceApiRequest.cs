/*
 * Collects the settings for a per-location performance request. It takes one date range and a
 * geographic level with an optional parent scope, given as a level and value pair or as a path.
 * Paging goes through Offset and Limit, and ordering through SortBy and SortDesc. Defaults give a
 * continent-level view sorted by sessions from highest down, while Offset and Limit stay at the
 * int default of zero unless set. Only the single range's end date feeds the cache.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;


namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// API request for comprehensive geographic location performance analysis
/// Combines geographic distribution with engagement metrics for content strategy insights
/// </summary>
public record GetGeographicLocationPerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always a one-entry sequence; the null-conditional access gives a null entry when DateRange
    /// is null instead of throwing.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };

    /// <summary>
    /// Date range to analyze for geographic performance metrics
    /// </summary>
    public DateRange DateRange { get; set; } = new();

    /// <summary>
    /// Geographic level: continent, region, country
    /// </summary>
    public string Level { get; set; } = "continent";

    /// <summary>
    /// Parent geographic scope for hierarchical analysis
    /// </summary>
    public string ParentScopeLevel { get; set; }

    /// <summary>
    /// Parent geographic scope value for filtering
    /// </summary>
    public string ParentScopeValue { get; set; }
    
    /// <summary>
    /// Hierarchy path for recursive filtering (e.g., "continent:amer->region:noram->country:us")
    /// </summary>
    public string ParentScopePath { get; set; }

    /// <summary>
    /// Pagination offset for large geographic datasets
    /// </summary>
    public int Offset { get; set; }

    /// <summary>
    /// Results limit for geographic performance analysis
    /// </summary>
    public int Limit { get; set; }

    /// <summary>
    /// Primary sort metric for geographic performance (sessions, users, engagementRate, etc.)
    /// </summary>
    public string SortBy { get; set; } = "sessions";

    /// <summary>
    /// Sort direction - true for descending (highest performing first)
    /// </summary>
    public bool SortDesc { get; set; } = true;
}
