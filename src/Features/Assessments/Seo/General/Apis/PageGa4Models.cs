/*
 * Defines request and response shapes for the page audience and content endpoints. GetPageGa4Input
 * carries the page identity and period, and rejects a blank ContentId or Language. Its static
 * ValidatePageFields is reused by GetPageAudienceBreakdownInput, which repeats the same fields
 * instead of inheriting them and adds Dimension, Limit and sort rules. Results pair current
 * figures with previous-period ones, either as overview metrics or as per-dimension breakdown
 * items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.Attributes;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using GoogleAnalyticsPeriodLength = Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.PeriodLength;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

/// <summary>
/// ExpectedSiteDefinitionId is internal, so MVC model binding never fills it from the query string.
/// It stays null unless code sets it.
/// </summary>
public class GetPageGa4Input : IValidatableObject
{
    /// <summary>
    /// The external GA page content ID for the selected language.
    /// </summary>
    [Required]
    public string ContentId { get; set; }

    /// <summary>
    /// The page language as selected in the CMS assessment context.
    /// </summary>
    [Required]
    public string Language { get; set; }

    /// <summary>
    /// The site definition selected in the CMS assessment context.
    /// </summary>
    internal Guid? ExpectedSiteDefinitionId { get; set; }

    /// <summary>
    /// Optional comparison period to use.
    /// </summary>
    public GoogleAnalyticsPeriodLength Period { get; set; }

    /// <summary>
    /// Virtual so subtypes can extend the checks. It yields one result per blank field, so a
    /// request missing both ContentId and Language gets two results.
    /// </summary>
    public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext) =>
        ValidatePageFields(ContentId, Language);

    /// <summary>
    /// Takes plain values rather than an instance, so types outside this hierarchy can apply the
    /// same rules. Whitespace counts as blank: a Language of " " yields the Language error.
    /// </summary>
    internal static IEnumerable<ValidationResult> ValidatePageFields(string contentId, string language)
    {
        if (string.IsNullOrWhiteSpace(contentId))
        {
            yield return new ValidationResult("ContentId is required.", [nameof(ContentId)]);
        }

        if (string.IsNullOrWhiteSpace(language))
        {
            yield return new ValidationResult("Language is required.", [nameof(Language)]);
        }
    }
}

/// <summary>
/// Empty subtypes: they inherit every field and the base validation unchanged.
/// </summary>
public class GetPageAudienceOverviewInput : GetPageGa4Input;

public class GetPageGa4ContentOverviewInput : GetPageGa4Input;

/// <summary>
/// Not derived from GetPageGa4Input, so any change to the shared page fields has to be repeated
/// here by hand.
/// </summary>
public class GetPageAudienceBreakdownInput : IValidatableObject
{
    /// <summary>
    /// The external GA page content ID for the selected language.
    /// </summary>
    [Required]
    public string ContentId { get; set; }

    /// <summary>
    /// The page language as selected in the CMS assessment context.
    /// </summary>
    [Required]
    public string Language { get; set; }

    /// <summary>
    /// The site definition selected in the CMS assessment context.
    /// </summary>
    internal Guid? ExpectedSiteDefinitionId { get; set; }

    /// <summary>
    /// The GA dimension to break down, such as country, deviceCategory, operatingSystem,
    /// browser, or sessionSource.
    /// </summary>
    [Required]
    public string Dimension { get; set; } = string.Empty;

    /// <summary>
    /// The maximum number of dimension values to return.
    /// </summary>
    [Range(1, GoogleAnalyticsConstants.PageInsights.MaxAudienceBreakdownLimit)]
    public int Limit { get; set; } = GoogleAnalyticsConstants.PageInsights.DefaultAudienceBreakdownLimit;

    /// <summary>
    /// Optional comparison period to use.
    /// </summary>
    public GoogleAnalyticsPeriodLength Period { get; set; }

    /// <summary>
    /// Optional result sort metric. Supports activeUsers and value.
    /// </summary>
    public string SortBy { get; set; } = "activeUsers";

    /// <summary>
    /// Sort descending when true; otherwise sort ascending.
    /// </summary>
    public bool SortDesc { get; set; } = true;

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        foreach (var result in GetPageGa4Input.ValidatePageFields(ContentId, Language))
        {
            yield return result;
        }

        // The ordinal comparer makes the Dimension match exact and case-sensitive, so a value that
        // differs from a list entry only in letter case is rejected. The error message lists every
        // allowed entry.
        var dimensions = GoogleAnalyticsConstants.Dimensions.AudienceBreakdownDimensions;

        if (!dimensions.Contains(Dimension, System.StringComparer.Ordinal))
        {
            yield return new ValidationResult(
                $"{nameof(Dimension)} must be {string.Join(", ", dimensions)}.",
                [nameof(Dimension)]);
        }

        const string activeUsersSortMetric = "activeUsers";
        const string valueSortMetric = "value";
        // Unlike Dimension, SortBy ignores case: "Value" and "ACTIVEUSERS" pass, while null or
        // "sessions" fails.
        if (
            !string.Equals(SortBy, activeUsersSortMetric, System.StringComparison.OrdinalIgnoreCase)
            && !string.Equals(SortBy, valueSortMetric, System.StringComparison.OrdinalIgnoreCase)
        )
        {
            yield return new ValidationResult(
                $"{nameof(SortBy)} must be {activeUsersSortMetric} or {valueSortMetric}.",
                [nameof(SortBy)]);
        }
    }
}

/// <summary>
/// One breakdown row. PreviousActiveUsers is nullable, so a missing previous figure stays distinct
/// from 0.
/// </summary>
public class PageAudienceBreakdownItemModel
{
    public string Value { get; set; } = string.Empty;
    public long CurrentActiveUsers { get; set; }
    public long? PreviousActiveUsers { get; set; }
}

public class GetPageAudienceBreakdownResponse : GoogleAnalyticsListResponse<PageAudienceBreakdownItemModel>
{
    public string Dimension { get; set; } = string.Empty;
    public long CurrentTotalActiveUsers { get; set; }
    public long? PreviousTotalActiveUsers { get; set; }
}

/// <summary>
/// Current and Previous start as empty metric objects, so neither is null even when unset.
/// </summary>
public class PageAudienceOverviewModel : PageGa4ResponseModel
{
    public PageAudienceOverviewMetricsModel Current { get; set; } = new();
    public PageAudienceOverviewMetricsModel Previous { get; set; } = new();
    public GoogleAnalyticsPeriodLength Period { get; set; }
    public GscPeriodType PeriodType { get; set; }
}

public class PageAudienceOverviewMetricsModel
{
    public long ActiveUsers { get; set; }
    public long NewUsers { get; set; }
    public long ReturningActiveUsers { get; set; }
}

public class GetPageAudienceOverviewResponse : ResultDataResponse<PageAudienceOverviewModel>;
