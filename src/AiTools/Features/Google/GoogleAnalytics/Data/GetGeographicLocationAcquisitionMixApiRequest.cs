/*
 * Holds the settings for a traffic-source mix request by location. It takes one date range and a
 * location scope that defaults to country level with an empty value, optionally narrowed by a
 * hierarchy path. Only the range's end date is reported for caching.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// API request for geographic location acquisition mix - traffic source distribution by location
/// </summary>
public record GetGeographicLocationAcquisitionMixApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Returns a single-entry array holding the range's end date, or holding null when DateRange is
    /// null.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };

    /// <summary>
    /// Date range for analysis
    /// </summary>
    public DateRange DateRange { get; set; } = new();

    /// <summary>
    /// Geographic scope level: continent, country, region, city
    /// </summary>
    public string LocationScopeLevel { get; set; } = "country";

    /// <summary>
    /// Specific geographic scope value (optional - if provided, focuses on that location only)
    /// </summary>
    public string LocationScopeValue { get; set; } = string.Empty;

    /// <summary>
    /// Hierarchy path for recursive filtering (e.g., "continent:amer->region:noram->country:us")
    /// </summary>
    public string LocationScopePath { get; set; }
}
