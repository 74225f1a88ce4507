namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// REQUEST used in <see cref="IGoogleAnalyticsDataService.GetPageContentOverviewAsync"/>
/// </summary>
public record GetPageContentOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    /// <summary>
    /// Will be used in cache.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? [];

    /// <summary>Date ranges to query.</summary>
    public IEnumerable<global::Google.Analytics.Data.V1Beta.DateRange> DateRanges { get; set; } = [];

    /// <summary>Page path to filter the report.</summary>
    public string PagePath { get; set; } = string.Empty;

    /// <summary>Host name to filter the report.</summary>
    public string HostName { get; set; } = string.Empty;
}
