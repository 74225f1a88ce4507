/*
 * Request records describe landing page queries. One is an overview across several date ranges,
 * one is a trend over a single range with a GscPeriodType, and one is a paged, sorted and
 * searchable performance list. Each returns its end dates through the base class's cache override.
 */
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Google.Analytics.Admin.V1Beta;
using Google.Analytics.Data.V1Beta;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetLandingPageOverviewApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public IEnumerable<DateRange> DateRanges { get; set; } = Array.Empty<DateRange>();

    /// <summary>
    /// This gives one entry per range, in order. A null entry gives a null end date, and a null
    /// DateRanges gives an empty sequence.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => DateRanges?.Select(dateRange => dateRange?.EndDate) ?? Array.Empty<string>();
}

public record GetLandingPageOverviewTrendApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new();
    public GscPeriodType PeriodType { get; set; }

    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };
}

public record GetLandingPagePerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new DateRange();
    public int Offset { get; set; }
    public int Limit { get; set; }
    public string SortBy { get; set; } = "sessions";
    public bool SortDesc { get; set; } = true;
    public string SearchText { get; set; }

    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };
    public override string CacheSearchText => SearchText;
}
