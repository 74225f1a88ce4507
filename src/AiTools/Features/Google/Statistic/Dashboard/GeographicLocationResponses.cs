/*
 * Shapes the JSON returned by the geographic dashboard actions. Each Get...Response wraps one
 * model in a shared Google Analytics response base, except location performance, which extends the
 * paged-list base with a list-level currency code. Every model carries a CurrencyCode next to its
 * figures. All item collections default to empty arrays, so a result with no rows still yields a
 * non-null list.
 */
using System;
using System.Collections.Generic;

using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Empty subclasses of the shared traffic metric models give geographic results their own type
/// names while taking every metric field from the base.
/// </summary>
public class GeographicLocationMetricsModel : TrafficPerformanceMetricsModel;

public class GeographicLocationOverviewMetricsModel : TrafficOverviewMetricsModel;

public class GeographicLocationCoverageModel
{
    public string CurrencyCode { get; set; } = string.Empty;
    public int TotalSessions { get; set; }
    public int TotalContinents { get; set; }
    public int TotalCountries { get; set; }
    public int TotalRegions { get; set; }
    public int TotalCities { get; set; }
}

public class GeographicDistributionItemModel
{
    public string Location { get; set; } = string.Empty;
    public decimal Value { get; set; }
}

public class GeographicDistributionModel
{
    public string CurrencyCode { get; set; } = string.Empty;
    public string Level { get; set; } = string.Empty;
    public string Metric { get; set; } = string.Empty;
    /// <summary>
    /// Value and Total are decimal so one shape serves whichever metric the request named in
    /// Metric.
    /// </summary>
    public decimal Total { get; set; }
    public IEnumerable<GeographicDistributionItemModel> Items { get; set; } = Array.Empty<GeographicDistributionItemModel>();
}

public class GetGeographicCoverageResponse : GoogleAnalyticsResultDataResponse<GeographicLocationCoverageModel>;

public class GetGeographicDistributionResponse : GoogleAnalyticsResultDataResponse<GeographicDistributionModel>;

public class GeographicLocationPerformanceItemModel : GeographicLocationMetricsModel
{
    public string Location { get; set; } = string.Empty;
    public decimal Percentage { get; set; }
}

public class GetGeographicLocationPerformanceResponse : GoogleAnalyticsPagedListResponse<GeographicLocationPerformanceItemModel>
{
    /// <summary>
    /// Sits on the list response rather than on each item, so all ranked rows share one currency.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;
}

public class GeographicLocationDetailOverviewTrendItemModel : GeographicLocationOverviewMetricsModel
{
    public DateRange DateRange { get; set; }

    /// <summary>
    /// Marked obsolete, so any code that still reads or writes Date gets a compiler warning
    /// pointing to DateRange.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

public class GeographicLocationDetailOverviewModel
{
    public string CurrencyCode { get; set; } = string.Empty;
    /// <summary>
    /// Current and Previous start as empty metric objects, so the model never serialises either as
    /// null even if only one is filled.
    /// </summary>
    public GeographicLocationOverviewMetricsModel Current { get; set; } = new();
    public GeographicLocationOverviewMetricsModel Previous { get; set; } = new();
    public IEnumerable<GeographicLocationDetailOverviewTrendItemModel> Trend { get; set; } = Array.Empty<GeographicLocationDetailOverviewTrendItemModel>();
    /// <summary>
    /// Echo the requested scope so the caller can tell which location the figures belong to.
    /// </summary>
    public string LocationScopeLevel { get; set; } = string.Empty;
    public string LocationScopeValue { get; set; } = string.Empty;
}

public class GetGeographicLocationDetailOverviewResponse : GoogleAnalyticsResultDataResponse<GeographicLocationDetailOverviewModel>;

public class GeographicLocationAcquisitionMixItemModel
{
    public string ChannelGroup { get; set; } = string.Empty;
    public int Sessions { get; set; }
    public decimal Percentage { get; set; }
}

public class GeographicLocationAcquisitionMixModel
{
    public string CurrencyCode { get; set; } = string.Empty;
    public int TotalSessions { get; set; }
    public IEnumerable<GeographicLocationAcquisitionMixItemModel> Items { get; set; } = Array.Empty<GeographicLocationAcquisitionMixItemModel>();
}

public class GetGeographicLocationAcquisitionMixResponse : GoogleAnalyticsResultDataResponse<GeographicLocationAcquisitionMixModel>;

public class GeographicLocationDevicePerformanceItemModel
{
    public string DeviceCategory { get; set; } = string.Empty;
    /// <summary>
    /// The device mix counts active users where the acquisition mix counts sessions, so its total
    /// is TotalActiveUsers rather than TotalSessions.
    /// </summary>
    public int ActiveUsers { get; set; }
    public decimal Percentage { get; set; }
}

public class GeographicLocationDevicePerformanceModel
{
    public string CurrencyCode { get; set; } = string.Empty;
    public int TotalActiveUsers { get; set; }
    public IEnumerable<GeographicLocationDevicePerformanceItemModel> Items { get; set; } = Array.Empty<GeographicLocationDevicePerformanceItemModel>();
}

public class GetGeographicLocationDevicePerformanceResponse : GoogleAnalyticsResultDataResponse<GeographicLocationDevicePerformanceModel>;
