/*
 * Carries the settings for a geographic coverage request against a Google Analytics property: a
 * single date range, whose end date is reported for caching through the overridden CacheEndDates.
 */
using System.Collections.Generic;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// API request for geographic coverage analysis - identifies markets where content performs well geographically.
/// </summary>
public record GetGeographicCoverageApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Always yields exactly one entry, and if DateRange is set to null that entry is null rather
    /// than the sequence being empty.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };
    
    /// <summary>
    /// Date range for analysis
    /// </summary>
    public DateRange DateRange { get; set; } = new();
}
