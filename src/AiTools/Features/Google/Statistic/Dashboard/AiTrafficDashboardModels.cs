/*
 * Declares the request and response shapes for the AI traffic dashboard endpoints. Most inputs
 * extend GetGoogleAnalyticsDashboardInput and add a PeriodLength; two implement IValidatableObject
 * to reject unsupported metric or sort names, and Range attributes cap list limits. Response
 * models reuse shared metric sets, and each response class closes a generic Google Analytics
 * response so the endpoints can declare a concrete type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public class GetAiTrafficOverviewInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// Period is a non-nullable enum, so an omitted query value leaves its default value rather
    /// than null.
    /// </summary>
    public PeriodLength Period { get; set; }
}

public class AiTrafficOverviewMetricsModel : TrafficOverviewMetricsModel;

public class AiTrafficOverviewTrendItemModel : AiTrafficOverviewMetricsModel
{
    public DateRange DateRange { get; set; }

    /// <summary>
    /// Marked obsolete in favour of DateRange, so any code reading or setting Date gets a compiler
    /// warning.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

public class AiTrafficOverviewModel
{
    public GscPeriodType PeriodType { get; set; }
    /// <summary>
    /// Initialized to empty strings and collections so a freshly built model holds no null for
    /// these members.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;
    public AiTrafficOverviewMetricsModel Current { get; set; } = new();
    public AiTrafficOverviewMetricsModel Previous { get; set; } = new();
    public IEnumerable<AiTrafficOverviewTrendItemModel> Trend { get; set; } = [];
}

public class GetAiTrafficOverviewResponse : GoogleAnalyticsResultDataResponse<AiTrafficOverviewModel>;

public class GetAiTrafficSourceTrendInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    public PeriodLength Period { get; set; }
    /// <summary>
    /// Defaults to sessions when the query omits it; Validate still rejects any value outside the
    /// allowed field list.
    /// </summary>
    public string Metric { get; set; } = "sessions";
    /// <summary>
    /// A Limit outside 1 to 100, such as 0 or 101, fails validation; when omitted it stays 5.
    /// </summary>
    [Range(1, Google.GoogleAnalytics.GoogleAnalyticsConstants.Dashboard.MaxAiTrafficSourceTrendLimit)]
    public int Limit { get; set; } = Google.GoogleAnalytics.GoogleAnalyticsConstants.Dashboard.DefaultAiTrafficSourceTrendLimit;

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // IsNullOrWhiteSpace is evaluated first, so an empty or blank metric fails without
        // reaching the Contains lookup, whose comparison rules come from the constant collection.
        if (
            string.IsNullOrWhiteSpace(Metric)
            || !Google.GoogleAnalytics.GoogleAnalyticsConstants.Metrics.AiTrafficSourceMetricFields.Contains(Metric)
        )
        {
            // The message lists every allowed field joined by commas and is tied to Metric so it
            // is reported against that property.
            yield return new ValidationResult(
                $"Metric must be one of: {string.Join(", ", Google.GoogleAnalytics.GoogleAnalyticsConstants.Metrics.AiTrafficSourceMetricFields)}.",
                [nameof(Metric)]
            );
        }
    }
}

public class AiTrafficSourceTrendPointModel
{
    public DateRange DateRange { get; set; }

    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
    public decimal Value { get; set; }
}

public class AiTrafficSourceTrendItemModel
{
    public string Source { get; set; } = string.Empty;
    public IEnumerable<AiTrafficSourceTrendPointModel> Points { get; set; } = [];
}

public class AiTrafficSourceTrendModel
{
    public GscPeriodType PeriodType { get; set; }
    public IEnumerable<AiTrafficSourceTrendItemModel> Sources { get; set; } = [];
    /// <summary>
    /// Names the metric behind each point's Value and defaults to sessions.
    /// </summary>
    public string Metric { get; set; } = "sessions";
}

public class GetAiTrafficSourceTrendResponse : GoogleAnalyticsResultDataResponse<AiTrafficSourceTrendModel>;

public class GetAiTrafficSourceShareInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
    [Range(1, Google.GoogleAnalytics.GoogleAnalyticsConstants.Dashboard.MaxAiTrafficSourceShareLimit)]
    public int Limit { get; set; } = Google.GoogleAnalytics.GoogleAnalyticsConstants.Dashboard.DefaultAiTrafficSourceShareLimit;
}

public class AiTrafficSourceShareItemModel
{
    public string Source { get; set; } = string.Empty;
    public int Sessions { get; set; }
    public decimal Percentage { get; set; }
}

public class AiTrafficSourceShareModel
{
    public int TotalSessions { get; set; }
    public IEnumerable<AiTrafficSourceShareItemModel> Sources { get; set; } = [];
}

public class GetAiTrafficSourceShareResponse : GoogleAnalyticsResultDataResponse<AiTrafficSourceShareModel>;

public class GetAiTrafficSourcePerformanceInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }

    public string? SearchText { get; set; }
}

public class AiTrafficSourcePerformanceItemModel
{
    public string Source { get; set; } = string.Empty;
    public int Sessions { get; set; }
    public int EngagedSessions { get; set; }
    public decimal SessionKeyEventRate { get; set; }
    public decimal AverageSessionDuration { get; set; }
    public decimal AverageEngagementTimePerSession { get; set; }
    public decimal BounceRate { get; set; }
    public int KeyEvents { get; set; }
    public decimal PurchaseRevenue { get; set; }
    public decimal TotalRevenue { get; set; }
    public decimal EngagementRate { get; set; }
    public int EventCount { get; set; }
    public decimal EventValue { get; set; }
}

public class GetAiTrafficSourcePerformanceResponse : GoogleAnalyticsListResponse<AiTrafficSourcePerformanceItemModel>
{
    /// <summary>
    /// CurrencyCode is the only addition to the base list response and gives the unit for the
    /// revenue columns of the rows.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;
}

/// <summary>
/// Does not extend GetGoogleAnalyticsDashboardInput, so it declares SiteMappingId itself; the Guid
/// is nullable so Required can catch a missing value, since a non-nullable Guid always holds a
/// value and would pass Required.
/// </summary>
public class GetAiTrafficTopPagesInput : GoogleAnalyticsPagedInput, IValidatableObject
{
    [Required]
    public Guid? SiteMappingId { get; set; }
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Overrides the paged base defaults so ranking is by sessions, highest first, unless the query
    /// says otherwise.
    /// </summary>
    public override string SortBy { get; set; } = "sessions";
    public override bool SortDesc { get; set; } = true;

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // sessions and landingPage must match exactly, percentage matches in any case, and a null
        // or empty SortBy is accepted; for example sessions passes, Sessions fails and PERCENTAGE
        // passes.
        if (
            string.IsNullOrEmpty(SortBy)
            || SortBy is "sessions" or "landingPage"
            || string.Equals(SortBy, "percentage", StringComparison.OrdinalIgnoreCase)
        )
        {
            yield break;
        }

        // Any other value yields a single error attached to SortBy.
        yield return new ValidationResult(
            "SortBy is not supported for AI traffic top pages reporting.",
            [nameof(SortBy)]
        );
    }
}

/// <summary>
/// Shared metric columns for the top pages and top countries rows, which each add their own label
/// and a Percentage.
/// </summary>
public class AiTrafficTopMetricsModel
{
    public int Sessions { get; set; }
    public int EngagedSessions { get; set; }
    public decimal SessionKeyEventRate { get; set; }
    public decimal AverageSessionDuration { get; set; }
    public decimal AverageEngagementTimePerSession { get; set; }
    public decimal BounceRate { get; set; }
    public int KeyEvents { get; set; }
    public decimal PurchaseRevenue { get; set; }
    public decimal TotalRevenue { get; set; }
    public decimal EngagementRate { get; set; }
    public int EventCount { get; set; }
    public decimal EventValue { get; set; }
}

public class AiTrafficTopPageItemModel : AiTrafficTopMetricsModel
{
    public string LandingPage { get; set; } = string.Empty;
    public decimal Percentage { get; set; }
}

public class GetAiTrafficTopPagesResponse : GoogleAnalyticsPagedListResponse<AiTrafficTopPageItemModel>;

public class GetAiTrafficTopCountriesInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}

public class AiTrafficTopCountryItemModel : AiTrafficTopMetricsModel
{
    public string Country { get; set; } = string.Empty;
    public decimal Percentage { get; set; }
}

public class GetAiTrafficTopCountriesResponse : GoogleAnalyticsListResponse<AiTrafficTopCountryItemModel>;
