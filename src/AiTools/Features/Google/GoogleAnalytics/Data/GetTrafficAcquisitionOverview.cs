/*
 * Records that shape traffic-acquisition report results: trend items pair a date range with
 * overview metrics, per-channel values or per-source/medium values, and result records wrap
 * collections of these items. Collections default to empty arrays and strings to empty, so a
 * result built without data yields empty values rather than null.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

public record TrafficAcquisitionOverviewTrendApiItem : TrafficAcquisitionOverviewMetricsApiItem
{
    public DateRange DateRange { get; set; }

    /// <summary>
    /// Marked obsolete in favour of DateRange, but the two are separate properties and nothing
    /// keeps them in agreement, so whoever fills the record must set both.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

public record TrafficAcquisitionChannelTrendApiItem
{
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public IEnumerable<TrafficAcquisitionChannelTrendMetricsApiItem> Channels { get; set; } = [];
}

public record TrafficAcquisitionChannelTrendMetricsApiItem
{
    public string ChannelGroup { get; set; } = string.Empty;

    /// <summary>
    /// The record does not say which metric Value holds.
    /// </summary>
    public decimal Value { get; set; }
}

public record TrafficAcquisitionSourceMediumApiItem
{
    public string Source { get; set; } = string.Empty;

    public string Medium { get; set; } = string.Empty;
}

public record TrafficAcquisitionSourceMediumTrendApiItem
{
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }

    public IEnumerable<TrafficAcquisitionSourceMediumTrendMetricsApiItem> SourceMediums { get; set; } = [];
}

public record TrafficAcquisitionSourceMediumTrendMetricsApiItem
{
    public string Source { get; set; } = string.Empty;

    public string Medium { get; set; } = string.Empty;

    /// <summary>
    /// Source and Medium together identify the entry the Value belongs to.
    /// </summary>
    public decimal Value { get; set; }
}

public record GetTrafficAcquisitionOverviewApiResults : GoogleAnalyticsDataApiResults
{
    /// <summary>
    /// The overview trend results below carry no currency code.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<TrafficAcquisitionOverviewApiItem> Items { get; set; } = [];
}

public record GetTrafficAcquisitionChannelOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public string CurrencyCode { get; set; } = string.Empty;

    public IEnumerable<TrafficAcquisitionChannelTrendApiItem> Items { get; set; } = [];
}

public record GetTrafficAcquisitionOverviewTrendApiResults : GoogleAnalyticsDataApiResults
{
    public IEnumerable<TrafficAcquisitionOverviewTrendApiItem> Items { get; set; } = [];
}
