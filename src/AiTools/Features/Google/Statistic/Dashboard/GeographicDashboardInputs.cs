/*
 * Defines the query-bound inputs for the geographic dashboard and the checks they run on
 * themselves. Every geographic level carried must match an entry of GeographicLocationDimensions
 * ignoring case, and any scope path must pass GeographicScopePath.TryParse. Because each Validate
 * is an iterator, every failed check yields its own ValidationResult while later checks still run,
 * so one request can report several errors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

/// <summary>
/// Names one location: Level is the geographic dimension, Value the location within it, and Path
/// the optional chain that GeographicScopePath.TryParse must accept when an enclosing input
/// validates the scope.
/// </summary>
public class GeographicLocationScopeInput
{
    [Required]
    public string Level { get; set; } = "country";

    [Required]
    public string Value { get; set; } = string.Empty;

    public string? Path { get; set; }
}

public class GetGeographicDistributionInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    /// <summary>
    /// These defaults apply when the query omits them, so a bare request asks for activeUsers by
    /// continent.
    /// </summary>
    public string Level { get; set; } = "continent";
    public string Metric { get; set; } = "activeUsers";
    public PeriodLength Period { get; set; }
    public GeographicLocationScopeInput? ParentScope { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        foreach (var result in ValidateScope(Level, nameof(Level)))
        {
            yield return result;
        }

        // Unlike levels, the metric is checked with the collection's own Contains, so its case
        // handling is whatever GeographicDistributionMetricFields uses.
        if (! GoogleAnalyticsConstants.Metrics.GeographicDistributionMetricFields.Contains(Metric))
        {
            yield return new ValidationResult("Metric is not supported for geographic distribution.", new[] { nameof(Metric) });
        }

        if (ParentScope is null)
        {
            yield break;
        }

        // A bad parent level is reported under ParentScope.Level, apart from the top-level Level.
        foreach (var result in ValidateScope(ParentScope.Level, $"{nameof(ParentScope)}.{nameof(ParentScope.Level)}"))
        {
            yield return result;
        }

        if (! GeographicScopePath.TryParse(ParentScope.Path, out _))
        {
            yield return new ValidationResult("ParentScope.Path is not a valid geographic path.", new[] { nameof(ParentScope) });
        }
    }

    private static IEnumerable<ValidationResult> ValidateScope(string value, string memberName)
    {
        // The OrdinalIgnoreCase comparison means Country or COUNTRY is accepted wherever country
        // is a listed dimension.
        if (! GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Any(dimension => string.Equals(dimension, value, System.StringComparison.OrdinalIgnoreCase)))
        {
            yield return new ValidationResult($"{memberName} is not a supported geographic dimension.", new[] { memberName });
        }
    }
}

public class GetGeographicCoverageInput : GetGoogleAnalyticsDashboardInput
{
    public PeriodLength Period { get; set; }
}

public class GetGeographicLocationPerformanceInput : GoogleAnalyticsPagedInput, IValidatableObject
{
    /// <summary>
    /// Nullable so that an omitted query value stays null and [Required] rejects it; a plain Guid
    /// would default to Guid.Empty and pass.
    /// </summary>
    [Required]
    public Guid? SiteMappingId { get; set; }

    /// <summary>
    /// Overridden defaults make an unsorted request rank locations by sessions, highest first.
    /// </summary>
    public override string SortBy { get; set; } = "sessions";
    public override bool SortDesc { get; set; } = true;
    public PeriodLength Period { get; set; }
    public string Level { get; set; } = "continent";
    public GeographicLocationScopeInput? ParentScope { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        foreach (var result in ValidateScope(Level, nameof(Level)))
        {
            yield return result;
        }

        if (ParentScope is null)
        {
            yield break;
        }

        foreach (var result in ValidateScope(ParentScope.Level, $"{nameof(ParentScope)}.{nameof(ParentScope.Level)}"))
        {
            yield return result;
        }

        if (! GeographicScopePath.TryParse(ParentScope.Path, out _))
        {
            yield return new ValidationResult("ParentScope.Path is not a valid geographic path.", new[] { nameof(ParentScope) });
        }
    }

    private static IEnumerable<ValidationResult> ValidateScope(string value, string memberName)
    {
        if (! GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Any(dimension => string.Equals(dimension, value, System.StringComparison.OrdinalIgnoreCase)))
        {
            yield return new ValidationResult($"{memberName} is not a supported geographic dimension.", new[] { memberName });
        }
    }
}

public abstract class GetGeographicLocationScopedInput : GetGoogleAnalyticsDashboardInput, IValidatableObject
{
    [Required]
    public GeographicLocationScopeInput LocationScope { get; set; } = new();

    public PeriodLength Period { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (! GoogleAnalyticsConstants.Dimensions.GeographicLocationDimensions.Any(dimension => string.Equals(dimension, LocationScope.Level, System.StringComparison.OrdinalIgnoreCase)))
        {
            yield return new ValidationResult($"{nameof(LocationScope)}.{nameof(LocationScope.Level)} is not a supported geographic dimension.", new[] { nameof(LocationScope) });
        }

        if (! GeographicScopePath.TryParse(LocationScope.Path, out _))
        {
            yield return new ValidationResult($"{nameof(LocationScope)}.{nameof(LocationScope.Path)} is not a valid geographic path.", new[] { nameof(LocationScope) });
        }
    }
}

/// <summary>
/// Empty subclasses give each location endpoint its own input type, while all three share the scope
/// and period rules above.
/// </summary>
public class GetGeographicLocationDetailOverviewInput : GetGeographicLocationScopedInput;

public class GetGeographicLocationAcquisitionMixInput : GetGeographicLocationScopedInput;

public class GetGeographicLocationDevicePerformanceInput : GetGeographicLocationScopedInput;
