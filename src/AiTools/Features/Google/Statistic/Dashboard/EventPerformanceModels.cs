/*
 * Request and response models for the GA4 event dashboard: overview, key event contribution, paged
 * performance rows and per-event breakdowns. Inputs carry the defaults the endpoints rely on. Key
 * event contribution returns 5 items unless told otherwise, limited to 1–100. Breakdowns page 10
 * rows, also limited to 1–100, grouped by "sessionSourceMedium". Both paged inputs sort by
 * "eventCount" descending. The two paged inputs add IValidatableObject checks so that only the
 * listed GA4 sort fields and breakdown dimensions get through. Response models reuse the shared
 * traffic metric models and the GA4 result wrappers, adding only event-specific fields.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Represents a request for GA4 event overview metrics and trend for the selected period.
/// </summary>
public class GetEventOverviewInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// Gets or sets the reporting period.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Gets or sets the selected event name.
    /// </summary>
    public string? EventName { get; set; }
}

/// <summary>
/// Represents a request for key event contribution for the selected period.
/// </summary>
public class GetKeyEventContributionInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// Gets or sets the reporting period.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of key events to return.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxKeyEventContributionLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultKeyEventContributionLimit;
}

/// <summary>
/// Returns event overview metrics.
/// </summary>
public class EventOverviewMetricsModel : TrafficOverviewMetricsModel
{
}

/// <summary>
/// Represents one event overview trend point.
/// </summary>
public class EventOverviewTrendItemModel : EventOverviewMetricsModel
{
    /// <summary>
    /// Gets or sets the date range label returned by GA4.
    /// </summary>
    public DateRange? DateRange { get; set; }

    /// <summary>
    /// Kept beside DateRange but marked obsolete, so any code that reads or sets it gets a compiler
    /// warning pointing to DateRange.
    /// </summary>
    [Obsolete("Use DateRange instead.")]
    public DateTime Date { get; set; }
}

/// <summary>
/// Returns event overview page data.
/// </summary>
public class EventOverviewModel
{
    /// <summary>
    /// Gets or sets the property currency code returned by GA4.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the current period metrics.
    /// </summary>
    public EventOverviewMetricsModel Current { get; set; } = new EventOverviewMetricsModel();

    /// <summary>
    /// Gets or sets the previous period metrics.
    /// </summary>
    public EventOverviewMetricsModel Previous { get; set; } = new EventOverviewMetricsModel();

    /// <summary>
    /// Gets or sets the selected event trend.
    /// </summary>
    public IEnumerable<EventOverviewTrendItemModel> Trend { get; set; } = Array.Empty<EventOverviewTrendItemModel>();
}

/// <summary>
/// Represents event overview response.
/// </summary>
public class GetEventOverviewResponse : GoogleAnalyticsResultDataResponse<EventOverviewModel>
{
}

/// <summary>
/// Represents a request for paged event performance rows.
/// </summary>
public class GetEventPerformanceInput : GoogleAnalyticsPagedInput, IValidatableObject
{
    /// <summary>
    /// Gets or sets the mapped GA4 property id.
    /// </summary>
    [Required]
    public Guid? SiteMappingId { get; set; }

    /// <summary>
    /// Gets or sets the reporting period.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Gets or sets whether the request should return key events instead of all events.
    /// </summary>
    public bool IsKeyEvent { get; set; }

    /// <summary>
    /// Gets or sets whether the request should aggregate key event rows by event name.
    /// </summary>
    public bool AggregateByEventName { get; set; }

    /// <summary>
    /// Gets or sets the GA4 sort field.
    /// </summary>
    public override string SortBy { get; set; } = "eventCount";

    /// <summary>
    /// Gets or sets whether the sort direction is descending.
    /// </summary>
    public override bool SortDesc { get; set; } = true;

    /// <inheritdoc />
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // SortBy must be one of the seven listed event fields, compared case-sensitively. A null
        // SortBy matches none of the constants, so it is also rejected here, unlike in the
        // breakdown input.
        if (SortBy is not ("eventName" or "keyEvents" or "isKeyEvent" or "eventCount" or "eventValue" or "activeUsers" or "eventCountPerUser"))
        {
            // The error is tied to SortBy so the validation response points at that field.
            yield return new ValidationResult("SortBy is not supported for event reporting.", [nameof(SortBy)]);
        }
    }
}

/// <summary>
/// Returns event performance row.
/// </summary>
public class EventPerformanceItemModel : TrafficPerformanceMetricsModel
{
    /// <summary>
    /// Gets or sets whether the event is marked as a key event.
    /// </summary>
    public bool IsKeyEvent { get; set; }

    /// <summary>
    /// Gets or sets the GA4 event name.
    /// </summary>
    public string EventName { get; set; } = string.Empty;
}

/// <summary>
/// Represents event performance response.
/// </summary>
public class GetEventPerformanceResponse : GoogleAnalyticsPagedListResponse<EventPerformanceItemModel>
{
    /// <summary>
    /// Gets or sets the property currency code returned by GA4.
    /// </summary>
    public string CurrencyCode { get; set; } = string.Empty;
}

/// <summary>
/// Represents a request for paged one-event breakdown rows.
/// </summary>
public class GetEventBreakdownInput : GoogleAnalyticsPagedInput, IValidatableObject
{
    /// <summary>
    /// Gets or sets the mapped GA4 property id.
    /// </summary>
    [Required]
    public Guid? SiteMappingId { get; set; }

    /// <summary>
    /// Gets or sets the selected event name.
    /// </summary>
    [Required]
    public string EventName { get; set; } = null!;

    /// <summary>
    /// Gets or sets the reporting period.
    /// </summary>
    public PeriodLength Period { get; set; }

    /// <summary>
    /// Gets or sets the selected breakdown dimension.
    /// </summary>
    public string Dimension { get; set; } = "sessionSourceMedium";

    /// <summary>
    /// Gets or sets the number of rows per page.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.Dashboard.MaxEventBreakdownPageSize)]
    public override int ItemsPerPage { get; set; } = GoogleAnalyticsConstants.Dashboard.DefaultEventBreakdownPageSize;

    /// <summary>
    /// Gets or sets the GA4 sort field.
    /// </summary>
    public override string SortBy { get; set; } = "eventCount";

    /// <summary>
    /// Gets or sets whether the sort direction is descending.
    /// </summary>
    public override bool SortDesc { get; set; } = true;

    /// <inheritdoc />
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Here a null SortBy passes, and only the four metric fields are accepted; dimension-like
        // fields such as eventName are not valid breakdown sorts.
        if (SortBy is not null and not (
            "eventCount" or
            "activeUsers" or
            "keyEvents" or
            "eventValue"))
        {
            yield return new ValidationResult("SortBy is not supported for event breakdown reporting.", [nameof(SortBy)]);
        }

        // Dimension must be non-blank and appear in EventBreakdownDimensions under ordinal
        // comparison, so a value that differs only in letter case is rejected.
        if (string.IsNullOrWhiteSpace(Dimension) ||
            !GoogleAnalyticsConstants.Dimensions.EventBreakdownDimensions.Contains(Dimension, StringComparer.Ordinal))
        {
            // Both checks run independently, so a request with a bad sort and a bad dimension gets
            // both errors at once; this message lists every allowed dimension.
            yield return new ValidationResult(
                "Dimension must be one of: " +
                string.Join(", ", GoogleAnalyticsConstants.Dimensions.EventBreakdownDimensions) +
                ".",
                [nameof(Dimension)]);
        }
    }
}
