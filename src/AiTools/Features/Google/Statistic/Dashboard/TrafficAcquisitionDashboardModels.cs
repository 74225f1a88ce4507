/*
 * Defines the request and response shapes for the traffic acquisition dashboard reports. Each
 * Get...Input class is bound from the query string by the controller, carries a Period and,
 * depending on the report, a Metric, a ChannelGroup filter, a Limit or paging and sort values, and
 * checks its own values through data annotations or an IValidatableObject Validate method. Each
 * Get...Response class wraps one report model in a shared Google Analytics response base, either
 * as a single result or as a paged list. Collection and nested object properties start as empty
 * arrays or new instances, so a freshly built model never holds null lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Overview input with only a period and an optional channel filter; it has no Metric or Limit,
/// because its response carries whole metric models rather than one chosen series.
/// </summary>
public class GetTrafficAcquisitionOverviewInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// Gets or sets the reporting window (today | 3days | 7days | 28days | 90days).
    /// <c>None</c> (default) means today-only.
    /// Use None when the user asks about today / right now.
    /// Use ThreeDays for the last 3 days, SevenDays for last week, 28/90Days for the corresponding ranges.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Optional Google Analytics default channel group to filter by.
    /// <para><strong>Fixed reference</strong> — present exactly one of these five GA4 values when the
    /// user names a traffic channel; <b>otherwise omit the parameter altogether</b>:</para>
    /// <list type="bullet">
    ///   <item><c>"Organic Search"</c></item>
    ///   <item><c>"Direct"</c></item>
    ///   <item><c>"Organic Social"</c></item>
    ///   <item><c>"Referral"</c></item>
    ///   <item><c>"Paid Search"</c></item>
    /// </list>
    /// <para>Anything else (e.g. "Unassigned", raw medium names such as "cpc" or "email",
    /// custom GA4 channel group strings, etc.) will result in an empty report.</para>
    /// </summary>
    public string ChannelGroup { get; set; }
}

/// <summary>
/// Hourly distribution input; its Metric is checked against TrafficTimeDistributionMetricFields, a
/// different list from the TrafficAcquisitionMetricFields used by the trend inputs.
/// </summary>
public class GetTrafficTimeDistributionInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    /// <summary>
    /// Left unset, this takes the enum's default value, None, which the overview input documents as
    /// today only.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// This metric determines what users are analyzing time distribution, such as sessions, active users, page views and so on.
    /// Allowed metric values: <c>sessions | totalUsers | newUsers | screenPageViews</c>.
    /// This metric maps to the indicator the dashboard is currently focused on, defaulting to <c>sessions</c> when unspecified.
    /// </summary>
    public string Metric { get; set; } = "sessions";

    /// <summary>
    /// Runs during model validation and yields at most one error. Null, empty or whitespace values
    /// fail before the list is consulted; any other value fails unless
    /// TrafficTimeDistributionMetricFields contains it. The message joins the allowed list with
    /// commas, so it stays in step with the constant: for a list of x and y it reads "Metric must
    /// be one of: x, y.".
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (string.IsNullOrWhiteSpace(Metric) ||
            !GoogleAnalyticsConstants.Metrics.TrafficTimeDistributionMetricFields.Contains(Metric))
        {
            // The error names the Metric member, so it is reported against that field rather than
            // against the whole input.
            yield return new ValidationResult(
                $"Metric must be one of: {string.Join(", ", GoogleAnalyticsConstants.Metrics.TrafficTimeDistributionMetricFields)}.",
                new[] { nameof(Metric) });
        }
    }
}

/// <summary>
/// Channel trend input with no ChannelGroup filter; its Metric is checked against the same
/// TrafficAcquisitionMetricFields list as the source/medium trend input.
/// </summary>
public class GetTrafficAcquisitionChannelTrendInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    public PeriodLength Period { get; set; }

    /// <summary>
    /// The metric type for analysis, such as sessions, active users, key events and so on.
    /// Allowed metric values: <c>sessions | totalUsers | keyEvents | totalRevenue</c>.
    /// This metric maps to the indicator the dashboard is currently focused on, defaulting to <c>sessions</c> when unspecified.
    /// </summary>
    public string Metric { get; set; } = "sessions";

    /// <summary>
    /// Values below 1 or above 100 fail model validation: 0 and 101 are rejected, while 1 and 100
    /// pass. If the query omits the value, the default of 5 stays.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxTrafficAcquisitionChannelTrendLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultTrafficAcquisitionChannelTrendLimit;

    /// <summary>
    /// The same single-error rule as the other metric inputs: a blank value, or any value outside
    /// TrafficAcquisitionMetricFields, produces one error on Metric.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (string.IsNullOrWhiteSpace(Metric) ||
            !GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields.Contains(Metric))
        {
            yield return new ValidationResult(
                $"Metric must be one of: {string.Join(", ", GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields)}.",
                new[] { nameof(Metric) });
        }
    }
}

/// <summary>
/// Adds a ChannelGroup filter to the Metric and Limit that the channel trend input takes.
/// </summary>
public class GetTrafficAcquisitionSourceMediumTrendInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    /// <summary>
    /// This indicates the time period for which users want to view the trend.
    /// Allowed period values: <c>None | 3Days | 7Days | 28Days | 90Days</c>.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// The metric type for analysis, such as sessions, active users, key events and so on.
    /// Allowed metric values: <c>sessions | totalUsers | keyEvents | totalRevenue</c>.
    /// This metric maps to the indicator the dashboard is currently focused on, defaulting to <c>sessions</c> when unspecified.
    /// </summary>
    public string Metric { get; set; } = "sessions";

    /// <summary>
    /// Optional Google Analytics default channel group to filter by.
    /// <para><strong>Fixed reference</strong> — present exactly one of these five GA4 values when the
    /// user names a traffic channel; <b>otherwise omit the parameter altogether</b>:</para>
    /// <list type="bullet">
    ///   <item><c>"Organic Search"</c></item>
    ///   <item><c>"Direct"</c></item>
    ///   <item><c>"Organic Social"</c></item>
    ///   <item><c>"Referral"</c></item>
    ///   <item><c>"Paid Search"</c></item>
    /// </list>
    /// <para>Anything else (e.g. "Unassigned", raw medium names such as "cpc" or "email",
    /// custom GA4 channel group strings, etc.) will result in an empty report.</para>
    /// </summary>
    public string ChannelGroup { get; set; }

    /// <summary>
    /// The same 1 to 100 range and default of 5 as the channel trend limit.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxTrafficAcquisitionSourceMediumLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultTrafficAcquisitionSourceMediumLimit;

    /// <summary>
    /// Identical to the channel trend check, so both trend endpoints accept exactly the same metric
    /// names.
    /// </summary>
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (string.IsNullOrWhiteSpace(Metric) ||
            !GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields.Contains(Metric))
        {
            yield return new ValidationResult(
                $"Metric must be one of: {string.Join(", ", GoogleAnalyticsConstants.Metrics.TrafficAcquisitionMetricFields)}.",
                new[] { nameof(Metric) });
        }
    }
}

/// <summary>
/// Derives from GoogleAnalyticsPagedInput and overrides its sort defaults. SiteMappingId is
/// nullable so that [Required] can tell a missing value from an empty Guid: a non-nullable Guid
/// would bind to Guid.Empty and pass.
/// </summary>
public class GetTrafficAcquisitionChannelPerformanceInput : GoogleAnalyticsPagedInput
{
    /// <summary>
    /// Gets or sets the SiteMapping ID that identifies the GA property to report on.
    /// </summary>
    [Required]
    public Guid? SiteMappingId { get; set; }

    /// <summary>
    /// This indicates the time period for which users want to view the trend.
    /// Allowed period values: <c>None | 3Days | 7Days | 28Days | 90Days</c>.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// To help users quickly identify the channel or source with maximum engagement. <br/>
    /// e.g. most sessions, highest traffic sessions, most users, highest value, etc <br/>
    /// <br/>
    /// Each part must have an order indicator.
    /// e.g. The most <strong>sessions</strong> for organic search: organic search is in descending order of sessions. <br/>
    /// e.g. Average session duration: The average session duration is in ascending order.
    /// <br/>
    /// Allowed valued fields: <c>SiteMappingId | Period | ChannelGroup | Sessions | ActiveUsers | KeyEvents | EngagementRate | AvgSessionDuration | DurationPerEngagedSession | Revenue | RevenuePerEngagedSession</c>.
    /// </summary>
    public override string SortBy { get; set; } = "sessions";

    /// <summary>
    /// Descending by default, so together with SortBy = sessions the channel with the most sessions
    /// comes first.
    /// </summary>
    public override bool SortDesc { get; set; } = true;
}

/// <summary>
/// Paged source/medium rows, with the same nullable SiteMappingId under [Required] and the same
/// sort defaults as the channel table, plus an optional ChannelGroup filter.
/// </summary>
public class GetTrafficAcquisitionSourceMediumPerformanceInput : GoogleAnalyticsPagedInput
{
    /// <summary>
    /// Gets or sets the SiteMapping ID that identifies the GA property to report on.
    /// </summary>
    [Required]
    public Guid? SiteMappingId { get; set; }

    /// <summary>
    /// This indicates the time period for which users want to view the trend.
    /// Allowed period values: <c>None | 3Days | 7Days | 28Days | 90Days</c>.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// To help users quickly identify the source or medium with maximum engagement. <br/>
    /// e.g. most sessions, highest traffic sessions, most users, highest value, etc <br/>
    /// <br/>
    /// Each part must have an order indicator.
    /// e.g. The most <strong>sessions</strong> for google/organic: google/organic is in descending order of sessions. <br/>
    /// e.g. Average session duration: The average session duration is in ascending order.
    /// <br/>
    /// Allowed valued fields: <c>SiteMappingId | Period | Source | Medium | Sessions | ActiveUsers | KeyEvents | EngagementRate | AvgSessionDuration | DurationPerEngagedSession | Revenue | RevenuePerEngagedSession</c>.
    /// </summary>
    public override string SortBy { get; set; } = "sessions";

    /// <summary>
    /// With both defaults in place, the source/medium pair with the most sessions heads the first
    /// page.
    /// </summary>
    public override bool SortDesc { get; set; } = true;

    /// <summary>
    /// Optional Google Analytics default channel group to filter by.
    /// <para><strong>Fixed reference</strong> — present exactly one of these five GA4 values when the
    /// user names a traffic channel; <b>otherwise omit the parameter altogether</b>:</para>
    /// <list type="bullet">
    ///   <item><c>"Organic Search"</c></item>
    ///   <item><c>"Direct"</c></item>
    ///   <item><c>"Organic Social"</c></item>
    ///   <item><c>"Referral"</c></item>
    ///   <item><c>"Paid Search"</c></item>
    /// </list>
    /// <para>Anything else (e.g. "Unassigned", raw medium names such as "cpc" or "email",
    /// custom GA4 channel group strings, etc.) will result in an empty report.</para>
    /// </summary>
    public string ChannelGroup { get; set; }
}

/// <summary>
/// Its Limit defaults to 6 rather than 5 but accepts the same 1 to 100 range. Only the Range
/// attribute validates this input, since it has no Validate method.
/// </summary>
public class GetTrafficAcquisitionSourceMediumDistributionInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// This indicates the time period for which users want to view the trend.
    /// Allowed period values: <c>None | 3Days | 7Days | 28Days | 90Days</c>.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Optional Google Analytics default channel group to filter by.
    /// <para><strong>Fixed reference</strong> — present exactly one of these five GA4 values when the
    /// user names a traffic channel; <b>otherwise omit the parameter altogether</b>:</para>
    /// <list type="bullet">
    ///   <item><c>"Organic Search"</c></item>
    ///   <item><c>"Direct"</c></item>
    ///   <item><c>"Organic Social"</c></item>
    ///   <item><c>"Referral"</c></item>
    ///   <item><c>"Paid Search"</c></item>
    /// </list>
    /// <para>Anything else (e.g. "Unassigned", raw medium names such as "cpc" or "email",
    /// custom GA4 channel group strings, etc.) will result in an empty report.</para>
    /// </summary>
    public string ChannelGroup { get; set; }

    /// <summary>
    /// An omitted value keeps 6; 0 or 101 fails model validation.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxSourceMediumDistributionLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultSourceMediumDistributionLimit;
}

/// <summary>
/// Takes a period and a limit only, with no channel filter.
/// </summary>
public class GetTrafficAcquisitionChannelDistributionInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// This indicates the time period for which users want to view the trend.
    /// Allowed period values: <c>None | 3Days | 7Days | 28Days | 90Days</c>.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// The same bounds and default as the trend limits.
    /// </summary>
    [Range(1, 100)]
    public int Limit { get; set; } = 5;
}

/// <summary>
/// Takes a period and a limit only; the Range attribute is its sole value check.
/// </summary>
public class GetTrafficAcquisitionTopReferrersInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// This indicates the time period for which users want to view the trend.
    /// Allowed period values: <c>None | 3Days | 7Days | 28Days | 90Days</c>.
    /// </summary>
    public PeriodLength Period { get; set; }

    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxTopReferrersLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultTopReferrersLimit;
}

/// <summary>
/// The same shape as the top referrers input, with a period and a limit only.
/// </summary>
public class GetTrafficAcquisitionTopSearchEnginesInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// This indicates the time period for which users want to view the trend.
    /// Allowed period values: <c>None | 3Days | 7Days | 28Days | 90Days</c>.
    /// </summary>
    public PeriodLength Period { get; set; }

    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxTopSearchEnginesLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultTopSearchEnginesLimit;
}

/// <summary>
/// Adds no members; it gives the acquisition overview its own type name over
/// TrafficOverviewMetricsModel, so any member added to the base appears here too.
/// </summary>
public class TrafficAcquisitionOverviewMetricsModel : TrafficOverviewMetricsModel
{
}

/// <summary>
/// One point of the overview trend: the full overview metric set plus the span it covers.
/// </summary>
public class TrafficAcquisitionOverviewTrendItemModel : TrafficAcquisitionOverviewMetricsModel
{
    /// <summary>
    /// The span this point covers; every trend item in this file pairs a DateRange with an obsolete
    /// Date in the same way.
    /// </summary>
    public DateRange DateRange { get; set; }
    
    /// <summary>
    /// Still a public settable property, so it stays part of the model for existing readers, while
    /// DateRange is the member to use.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

/// <summary>
/// Adds no members; used as the Total row type of both performance responses.
/// </summary>
public class TrafficAcquisitionPerformanceMetricsModel : TrafficPerformanceMetricsModel
{
}

/// <summary>
/// One channel's value inside a trend point. Value is decimal so one type can hold both counts and
/// revenue; what it measures follows the enclosing model's Metric.
/// </summary>
public class TrafficAcquisitionChannelTrendMetricsModel
{
    public string ChannelGroup { get; set; } = string.Empty;
    public decimal Value { get; set; }
}

/// <summary>
/// Source and Medium stay separate strings rather than one combined label.
/// </summary>
public class TrafficAcquisitionSourceMediumTrendMetricsModel
{
    public string Source { get; set; } = string.Empty;
    public string Medium { get; set; } = string.Empty;
    public decimal Value { get; set; }
}

/// <summary>
/// A performance table row: the shared metric columns plus the channel that keys the row.
/// </summary>
public class TrafficAcquisitionChannelPerformanceItemModel : TrafficPerformanceMetricsModel
{
    public string ChannelGroup { get; set; } = string.Empty;
}

/// <summary>
/// A row keyed by its Source and Medium pair, carrying the same metric columns as the channel row.
/// </summary>
public class TrafficAcquisitionSourceMediumPerformanceItemModel : TrafficPerformanceMetricsModel
{
    public string Source { get; set; } = string.Empty;
    public string Medium { get; set; } = string.Empty;
}

/// <summary>
/// The overview result: two metric snapshots, Current and Previous, for comparison, plus the
/// per-range trend points.
/// </summary>
public class TrafficAcquisitionOverviewModel
{
    public GscPeriodType PeriodType { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
    /// <summary>
    /// Has no initializer, so it stays null unless set, unlike CurrencyCode, which starts empty.
    /// </summary>
    public string AppliedChannelGroup { get; set; }
    /// <summary>
    /// Current and Previous both start as new instances, so a reader meets null only if code
    /// assigns it.
    /// </summary>
    public TrafficAcquisitionOverviewMetricsModel Current { get; set; } =
        new TrafficAcquisitionOverviewMetricsModel();

    public TrafficAcquisitionOverviewMetricsModel Previous { get; set; } =
        new TrafficAcquisitionOverviewMetricsModel();

    public IEnumerable<TrafficAcquisitionOverviewTrendItemModel> Trend { get; set; } =
        Array.Empty<TrafficAcquisitionOverviewTrendItemModel>();
}

public class TrafficAcquisitionChannelTrendModel
{
    public GscPeriodType PeriodType { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
    /// <summary>
    /// Names the metric that every Value in Trend holds; it starts as sessions, the same default as
    /// the input.
    /// </summary>
    public string Metric { get; set; } = "sessions";

    public IEnumerable<TrafficAcquisitionChannelTrendItemModel> Trend { get; set; } =
        Array.Empty<TrafficAcquisitionChannelTrendItemModel>();
}

/// <summary>
/// One time bucket of the channel trend, holding one value per channel.
/// </summary>
public class TrafficAcquisitionChannelTrendItemModel
{
    public DateRange DateRange { get; set; }
    
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
    
    public IEnumerable<TrafficAcquisitionChannelTrendMetricsModel> Channels { get; set; } =
        Array.Empty<TrafficAcquisitionChannelTrendMetricsModel>();
}

/// <summary>
/// Unlike the channel trend model, it carries AppliedChannelGroup to mirror the input's filter;
/// with no initializer, it stays null unless set.
/// </summary>
public class TrafficAcquisitionSourceMediumTrendModel
{
    public GscPeriodType PeriodType { get; set; }
    public string AppliedChannelGroup { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
    public string Metric { get; set; } = "sessions";

    public IEnumerable<TrafficAcquisitionSourceMediumTrendItemModel> Trend { get; set; } =
        Array.Empty<TrafficAcquisitionSourceMediumTrendItemModel>();
}

/// <summary>
/// One time bucket of the source/medium trend, holding one value per source/medium pair.
/// </summary>
public class TrafficAcquisitionSourceMediumTrendItemModel
{
    public DateRange DateRange { get; set; }
    
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
    
    public IEnumerable<TrafficAcquisitionSourceMediumTrendMetricsModel> SourceMediums { get; set; } =
        Array.Empty<TrafficAcquisitionSourceMediumTrendMetricsModel>();
}

/// <summary>
/// Adds no members; the endpoint gets a distinct response type over the shared result wrapper.
/// </summary>
public class GetTrafficAcquisitionOverviewResponse
    : GoogleAnalyticsResultDataResponse<TrafficAcquisitionOverviewModel>
{
}

/// <summary>
/// Paged channel rows, plus CurrencyCode for the revenue columns and a Total row over the same
/// metrics.
/// </summary>
public class GetTrafficAcquisitionChannelPerformanceResponse
    : GoogleAnalyticsPagedListResponse<TrafficAcquisitionChannelPerformanceItemModel>
{
    public string CurrencyCode { get; set; } = string.Empty;
    public TrafficAcquisitionPerformanceMetricsModel Total { get; set; } =
        new TrafficAcquisitionPerformanceMetricsModel();
}

/// <summary>
/// The same shape as the channel performance response, plus AppliedChannelGroup, which stays null
/// unless set.
/// </summary>
public class GetTrafficAcquisitionSourceMediumPerformanceResponse
    : GoogleAnalyticsPagedListResponse<TrafficAcquisitionSourceMediumPerformanceItemModel>
{
    public string AppliedChannelGroup { get; set; }
    public string CurrencyCode { get; set; } = string.Empty;
    public TrafficAcquisitionPerformanceMetricsModel Total { get; set; } =
        new TrafficAcquisitionPerformanceMetricsModel();
}

public class GetTrafficAcquisitionChannelTrendResponse
    : GoogleAnalyticsResultDataResponse<TrafficAcquisitionChannelTrendModel>
{
}

public class GetTrafficAcquisitionSourceMediumTrendResponse
    : GoogleAnalyticsResultDataResponse<TrafficAcquisitionSourceMediumTrendModel>
{
}

/// <summary>
/// TotalSessions and each item's Sessions are whole counts, while Percentage is decimal.
/// </summary>
public class TrafficAcquisitionSourceMediumDistributionModel
{
    public int TotalSessions { get; set; }

    public IEnumerable<TrafficAcquisitionSourceMediumDistributionItemModel> Items { get; set; } =
        Array.Empty<TrafficAcquisitionSourceMediumDistributionItemModel>();
}

public class TrafficAcquisitionSourceMediumDistributionItemModel
{
    public int Sessions { get; set; }
    public decimal Percentage { get; set; }
    public string Source { get; set; } = string.Empty;
    public string Medium { get; set; } = string.Empty;
}

/// <summary>
/// The channel counterpart of the source/medium distribution, with the same int counts and a
/// decimal Percentage per item.
/// </summary>
public class TrafficAcquisitionChannelDistributionModel
{
    public int TotalSessions { get; set; }

    public IEnumerable<TrafficAcquisitionChannelDistributionItemModel> Items { get; set; } =
        Array.Empty<TrafficAcquisitionChannelDistributionItemModel>();
}

public class TrafficAcquisitionChannelDistributionItemModel
{
    public int Sessions { get; set; }
    public decimal Percentage { get; set; }
    public string ChannelGroup { get; set; } = string.Empty;
}

public class GetTrafficAcquisitionSourceMediumDistributionResponse
    : GoogleAnalyticsResultDataResponse<TrafficAcquisitionSourceMediumDistributionModel>
{
}

public class GetTrafficAcquisitionChannelDistributionResponse
    : GoogleAnalyticsResultDataResponse<TrafficAcquisitionChannelDistributionModel>
{
}

/// <summary>
/// The referral total sits beside the referrer list, and each item carries its own sessions and
/// percentage.
/// </summary>
public class TrafficAcquisitionTopReferrersModel
{
    public int TotalReferralSessions { get; set; }

    public IEnumerable<TrafficAcquisitionTopReferrerItemModel> Referrers { get; set; } =
        Array.Empty<TrafficAcquisitionTopReferrerItemModel>();
}

public class TrafficAcquisitionTopReferrerItemModel
{
    public string Source { get; set; } = string.Empty;
    public int Sessions { get; set; }
    public decimal Percentage { get; set; }
}

public class GetTrafficAcquisitionTopReferrersResponse
    : GoogleAnalyticsResultDataResponse<TrafficAcquisitionTopReferrersModel>
{
}

/// <summary>
/// The organic search total sits beside the search engine list, and items have the same shape as
/// referrer items.
/// </summary>
public class TrafficAcquisitionTopSearchEnginesModel
{
    public int TotalOrganicSearchSessions { get; set; }

    public IEnumerable<TrafficAcquisitionTopSearchEngineItemModel> SearchEngines { get; set; } =
        Array.Empty<TrafficAcquisitionTopSearchEngineItemModel>();
}

public class TrafficAcquisitionTopSearchEngineItemModel
{
    public string Source { get; set; } = string.Empty;
    public int Sessions { get; set; }
    public decimal Percentage { get; set; }
}

public class GetTrafficAcquisitionTopSearchEnginesResponse
    : GoogleAnalyticsResultDataResponse<TrafficAcquisitionTopSearchEnginesModel>
{
}

/// <summary>
/// The window the hourly figures cover: start and end dates plus a day count.
/// </summary>
public class TrafficTimeDistributionPeriodModel
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int Days { get; set; }
}

/// <summary>
/// One hour bucket. TotalValue and AveragePerDay are decimal, so fractional averages are not
/// truncated.
/// </summary>
public class TrafficTimeDistributionItemModel
{
    public int Hour { get; set; }
    public decimal TotalValue { get; set; }
    public decimal AveragePerDay { get; set; }
}

/// <summary>
/// Period starts as a new instance and Items as an empty array, so an empty report still carries
/// both members.
/// </summary>
public class TrafficTimeDistributionModel
{
    public TrafficTimeDistributionPeriodModel Period { get; set; } = new TrafficTimeDistributionPeriodModel();
    /// <summary>
    /// Echoes the metric the hourly values measure; it starts as sessions, matching the input
    /// default.
    /// </summary>
    public string Metric { get; set; } = "sessions";

    public IEnumerable<TrafficTimeDistributionItemModel> Items { get; set; } =
        Array.Empty<TrafficTimeDistributionItemModel>();
}

public class GetTrafficTimeDistributionResponse
    : GoogleAnalyticsResultDataResponse<TrafficTimeDistributionModel>
{
}
