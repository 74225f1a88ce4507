/*
 * Defines the row shapes for traffic and event overview figures. An abstract base record holds the
 * shared metrics, with counts as int and rates, durations and money amounts as decimal. A second
 * abstract record adds nothing to it, and the overview row adds a period name. The trend row
 * extends the overview row with a DateRange and keeps an obsolete DateTime Date, which raises a
 * compiler warning wherever it is used. Because these are records, two rows compare equal only
 * when every inherited property matches.
 */
using System;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

/// <summary>
/// Represents the shared Google Analytics Data API traffic metrics.
/// </summary>
public abstract record TrafficOverviewMetricsApiModel
{
    /// <summary>The session count for the requested period.</summary>
    public int Sessions { get; set; }

    /// <summary>The total visitor count for the requested period.</summary>
    public int TotalUsers { get; set; }

    /// <summary>The active user count for the requested period.</summary>
    public int ActiveUsers { get; set; }

    /// <summary>The engaged session count for the requested period.</summary>
    public int EngagedSessions { get; set; }

    /// <summary>The session key event rate for the requested period.</summary>
    public decimal SessionKeyEventRate { get; set; }

    /// <summary>The average session duration for the requested period.</summary>
    public decimal AverageSessionDuration { get; set; }

    /// <summary>The average engagement time per session for the requested period.</summary>
    public decimal AverageEngagementTimePerSession { get; set; }

    /// <summary>The bounce rate for the requested period.</summary>
    public decimal BounceRate { get; set; }

    /// <summary>The new user count for the requested period.</summary>
    public int NewUsers { get; set; }

    /// <summary>The key event count for the requested period.</summary>
    public int KeyEvents { get; set; }

    /// <summary>The purchase revenue for the requested period.</summary>
    public decimal PurchaseRevenue { get; set; }

    /// <summary>The total revenue for the requested period.</summary>
    public decimal TotalRevenue { get; set; }

    /// <summary>The engagement rate for the requested period.</summary>
    public decimal EngagementRate { get; set; }

    /// <summary>The event count for the requested period.</summary>
    public int EventCount { get; set; }

    /// <summary>The event count per user for the requested period.</summary>
    public decimal EventCountPerUser { get; set; }

    /// <summary>The key event rate per user for the requested period.</summary>
    public decimal UserKeyEventRate { get; set; }

    /// <summary>The event value for the requested period.</summary>
    public decimal EventValue { get; set; }
}
/// <summary>
/// Declares no members of its own, so performance rows carry exactly the overview metric set while
/// still being a separate type from overview rows.
/// </summary>
public abstract record TrafficPerformanceMetricsApiModel : TrafficOverviewMetricsApiModel;

/// <summary>
/// Represents a Google Analytics Data API event overview row.
/// </summary>
public record EventOverviewApiItem : TrafficOverviewMetricsApiModel
{
    /// <summary>The name of the requested period.</summary>
    public string DateRangeName { get; set; }

    /// <summary>
    /// Sets DateRangeName to empty so a freshly built row never holds null there.
    /// EventOverviewTrendApiItem has no constructor of its own, so its default one calls this and
    /// gets the same default.
    /// </summary>
    public EventOverviewApiItem()
    {
        DateRangeName = string.Empty;
    }
}

/// <summary>
/// Represents a Google Analytics Data API event overview trend row.
/// </summary>
public record EventOverviewTrendApiItem : EventOverviewApiItem
{
    /// <summary>The date range of the requested period.</summary>
    public DateRange DateRange { get; set; }

    /// <summary>The date of the requested period.</summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}
