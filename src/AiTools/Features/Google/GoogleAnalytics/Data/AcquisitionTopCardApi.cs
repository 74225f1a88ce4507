/*
 * Three request records describe acquisition queries for one analytics property. Two of them ask
 * for paged, sorted and searchable rows, one by channel and one by source/medium. The third asks
 * for a source/medium distribution and has only a limit and a channel filter. Each returns its
 * single end date through the base class's cache overrides, and the two searchable ones also
 * return their search text.
 */
using EPiServer.Logging;
using Google.Analytics.Admin.V1Beta;
using Google.Analytics.Data.V1Beta;
using Microsoft.AspNetCore.Http;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record GetTrafficAcquisitionChannelPerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new DateRange();
    public int Offset { get; set; }
    public int Limit { get; set; }
    /// <summary>
    /// Unless a caller sets otherwise, rows sort by sessions, highest first.
    /// </summary>
    public string SortBy { get; set; } = "sessions";
    public bool SortDesc { get; set; } = true;
    public string SearchText { get; set; }

    /// <summary>
    /// A null DateRange still gives a one-element sequence holding null, not an empty one.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };
    public override string CacheSearchText => SearchText;
}

public record GetTrafficAcquisitionSourceMediumPerformanceApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new DateRange();
    public int Offset { get; set; }
    public int Limit { get; set; }
    public string SortBy { get; set; } = "sessions";
    public bool SortDesc { get; set; } = true;
    public string SearchText { get; set; }
    public string Source { get; set; }
    public string Medium { get; set; }
    public string ChannelGroup { get; set; }

    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };
    public override string CacheSearchText => SearchText;
}

public record GetTrafficAcquisitionSourceMediumDistributionApiRequest : GetGoogleAnalyticsPropertyApiRequest
{
    public DateRange DateRange { get; set; } = new DateRange();
    public int Limit { get; set; }
    public string ChannelGroup { get; set; }

    /// <summary>
    /// There is no search-text override here, so the base class's value applies.
    /// </summary>
    public override IEnumerable<string> CacheEndDates => new[] { DateRange?.EndDate };
}
