/*
 * Exposes six GET actions for the realtime dashboard. Each one binds query-string input, passes it
 * with the request's abort token to the realtime dashboard service, and turns the service's result
 * or list response into an HTTP result. The input classes carry the checks: Limit is shared
 * through inheritance, and the locations and breakdown inputs add cross-field rules through
 * IValidatableObject. The breakdown's country rule lives in a shared helper. The remaining classes
 * are the data and response shapes the service fills.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Controllers;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard.Realtime;
using Dorvatix.CMS.AiAssistant.AiTools.Filters;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.AspNetCore.Mvc;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard.Realtime;

public class RealtimeDashboardController : AiToolsApiControllerBase
{
    /// <summary>
    /// Injected service that does all the fetching; the controller holds no other state.
    /// </summary>
    private readonly IRealtimeDashboardService _realtimeDashboardService;

    public RealtimeDashboardController(IRealtimeDashboardService realtimeDashboardService)
    {
        _realtimeDashboardService = realtimeDashboardService;
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRealtimeStatisticsResponse>> GetRealtimeStatistics([FromQuery] GetGoogleAnalyticsDashboardInput input)
    {
        // Passing RequestAborted lets the fetch be cancelled when the client disconnects.
        GoogleAnalyticsResultDataResponse<RealtimeStatisticsModel> response =
            await _realtimeDashboardService.GetRealtimeStatisticsAsync(input, HttpContext.RequestAborted);

        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRealtimeTrafficResponse>> GetRealtimeTraffic([FromQuery] GetGoogleAnalyticsDashboardInput input)
    {
        GoogleAnalyticsResultDataResponse<RealtimeTrafficModel> response =
            await _realtimeDashboardService.GetRealtimeTrafficAsync(input, HttpContext.RequestAborted);

        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRealtimeTopPagesResponse>> GetRealtimeTopPages([FromQuery] GetRealtimeTopPagesInput input)
    {
        GoogleAnalyticsListResponse<RealtimeTopPageItemModel> response =
            await _realtimeDashboardService.GetRealtimeTopPagesAsync(input, HttpContext.RequestAborted);

        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRealtimeLocationsResponse>> GetRealtimeLocations([FromQuery] GetRealtimeLocationsInput input)
    {
        GoogleAnalyticsListResponse<RealtimeLocationItemModel> response =
            await _realtimeDashboardService.GetRealtimeLocationsAsync(input, HttpContext.RequestAborted);

        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRealtimeTopEventsResponse>> GetRealtimeTopEvents([FromQuery] GetRealtimeTopEventsInput input)
    {
        GoogleAnalyticsListResponse<RealtimeTopEventItemModel> response =
            await _realtimeDashboardService.GetRealtimeTopEventsAsync(input, HttpContext.RequestAborted);

        return response.ToActionResult(this);
    }

    [HttpGet]
    [AiToolsValidateInput]
    public async Task<ActionResult<GetRealtimeBreakdownResponse>> GetRealtimeBreakdown([FromQuery] GetRealtimeBreakdownInput input)
    {
        GoogleAnalyticsListResponse<RealtimeBreakdownItemModel> response =
            await _realtimeDashboardService.GetRealtimeBreakdownAsync(input, HttpContext.RequestAborted);

        return response.ToActionResult(this);
    }
}

public class GetRealtimeTopPagesInput : GetGoogleAnalyticsDashboardInput
{
    /// <summary>
    /// Bound from the query. When absent it stays 10, and values outside 1 to 50, such as 0 or 51,
    /// fail validation.
    /// </summary>
    [Range(1, 50)]
    public int Limit { get; set; } = 10;
}

/// <summary>
/// Location query that defaults to country rows; Country is accepted only alongside the city
/// dimension.
/// </summary>
public class GetRealtimeLocationsInput : GetRealtimeTopPagesInput, IValidatableObject
{
    public string Dimension { get; set; } = "country";
    public string Country { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Exact, case-sensitive match, so "City" or an empty value is rejected.
        if (Dimension is not ("country" or "city"))
        {
            yield return new ValidationResult("Dimension must be country or city.", [nameof(Dimension)]);
        }

        // A null Country always passes. Dimension "country" with Country "France" fails, and so
        // does "city" with "  "; "city" with "France" passes.
        if (Country is not null && (Dimension != "city" || string.IsNullOrWhiteSpace(Country)))
        {
            yield return new ValidationResult(
                "Country must be non-empty and can only be used with the city dimension.",
                [nameof(Country)]);
        }
    }
}

public class GetRealtimeTopEventsInput : GetRealtimeTopPagesInput;

/// <summary>
/// Custom breakdown query: Dimension and the Metrics list are required, SortBy must name one of
/// those metrics, and Country follows the same city-only rule as locations.
/// </summary>
public class GetRealtimeBreakdownInput : GetRealtimeTopPagesInput, IValidatableObject
{
    [Required]
    public string Dimension { get; set; } = string.Empty;

    /// <summary>
    /// MinLength(1) rejects an empty metrics list, and Required rejects a null one.
    /// </summary>
    [Required]
    [MinLength(1)]
    public string[] Metrics { get; set; } = [];

    public string SortBy { get; set; }
    public string Country { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Metrics ?? [] hands the check an empty array when Metrics is null. The error is attached
        // to both fields because either one may be the cause.
        if (!GoogleAnalyticsConstants.Realtime.IsSupportedBreakdown(Dimension, Metrics ?? []))
        {
            yield return new ValidationResult(
                "Dimension and metrics are not supported for realtime breakdown.",
                [nameof(Dimension), nameof(Metrics)]);
        }

        // An omitted SortBy passes. The comparison is ordinal, so with Metrics ["activeUsers"] a
        // SortBy of "ActiveUsers" fails.
        if (SortBy is not null && !(Metrics ?? []).Contains(SortBy, StringComparer.Ordinal))
        {
            yield return new ValidationResult("SortBy must be one of the requested metrics.", [nameof(SortBy)]);
        }

        // Forwards the shared country rule's results, which number none or one.
        foreach (ValidationResult result in RealtimeInputValidation.ValidateCountry(Dimension, Country))
        {
            yield return result;
        }
    }
}

internal static class RealtimeInputValidation
{
    /// <summary>
    /// Same rule as in GetRealtimeLocationsInput, with the error tied to the Country member name.
    /// It yields nothing when country is null.
    /// </summary>
    internal static IEnumerable<ValidationResult> ValidateCountry(string dimension, string country)
    {
        if (country is not null && (dimension != "city" || string.IsNullOrWhiteSpace(country)))
        {
            yield return new ValidationResult(
                "Country must be non-empty and can only be used with the city dimension.",
                [nameof(GetRealtimeBreakdownInput.Country)]);
        }
    }
}

public class RealtimeStatisticsModel
{
    public int ActiveUsersLast30Minutes { get; set; }
    public int ActiveUsersPreviousMinute { get; set; }
    /// <summary>
    /// Defaults to an empty sequence, so the property is never null unless it is set to null.
    /// </summary>
    public IEnumerable<RealtimeDeviceBreakdownModel> DeviceBreakdown { get; set; } =
        Array.Empty<RealtimeDeviceBreakdownModel>();
}

public class RealtimeDeviceBreakdownModel
{
    public string DeviceCategory { get; set; } = string.Empty;
    public int ActiveUsers { get; set; }
    public decimal Percentage { get; set; }
}

public class RealtimeTrafficModel
{
    public IEnumerable<RealtimeTrafficByMinuteModel> TrafficByMinute { get; set; } =
        Array.Empty<RealtimeTrafficByMinuteModel>();
}

public class RealtimeTrafficByMinuteModel
{
    public int ActiveUsers { get; set; }
    public int MinutesAgo { get; set; }
    public int ScreenPageViews { get; set; }
    public int EventCount { get; set; }
    public int KeyEvents { get; set; }
}

public class GetRealtimeStatisticsResponse : GoogleAnalyticsResultDataResponse<RealtimeStatisticsModel>;

public class GetRealtimeTrafficResponse : GoogleAnalyticsResultDataResponse<RealtimeTrafficModel>;

public class RealtimeTopPageItemModel
{
    public string PageTitle { get; set; } = string.Empty;
    public long ActiveUsers { get; set; }
    public long ScreenPageViews { get; set; }
}

public class GetRealtimeTopPagesResponse : GoogleAnalyticsListResponse<RealtimeTopPageItemModel>;

public class RealtimeLocationItemModel
{
    public string Location { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public long ActiveUsers { get; set; }
}

/// <summary>
/// Defaults to "country", the same default the locations input uses.
/// </summary>
public class GetRealtimeLocationsResponse : GoogleAnalyticsListResponse<RealtimeLocationItemModel>
{
    public string Dimension { get; set; } = "country";
}

public class RealtimeTopEventItemModel
{
    public string EventName { get; set; } = string.Empty;
    public long EventCount { get; set; }
    public long KeyEvents { get; set; }
    /// <summary>
    /// Nullable, so it can report a third state beyond true and false, apart from the KeyEvents
    /// count.
    /// </summary>
    public bool? IsKeyEvent { get; set; }
}

public class GetRealtimeTopEventsResponse : GoogleAnalyticsListResponse<RealtimeTopEventItemModel>;

public class RealtimeBreakdownItemModel
{
    public string DimensionValue { get; set; } = string.Empty;
    /// <summary>
    /// Has no default, unlike the location model's Country, so it stays null when not set.
    /// </summary>
    public string Country { get; set; }
    /// <summary>
    /// Keyed by metric name with ordinal comparison, which matches the case-sensitive SortBy check
    /// on the input.
    /// </summary>
    public Dictionary<string, long> Values { get; set; } = new(StringComparer.Ordinal);
}

public class GetRealtimeBreakdownResponse : GoogleAnalyticsListResponse<RealtimeBreakdownItemModel>
{
    public string Dimension { get; set; } = string.Empty;
    public string[] Metrics { get; set; } = [];
    /// <summary>
    /// Defaults to empty here, while the input's SortBy is null when omitted.
    /// </summary>
    public string SortBy { get; set; } = string.Empty;
}
