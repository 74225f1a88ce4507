/*
 * Defines the input and output models for a page's live Google Analytics view: an overview of
 * active users, views and events, and a breakdown by one realtime dimension. The live input adds
 * PageTitle to the content id and language. The breakdown input extends it with a dimension and a
 * limit from 1 to 20.
 */
using System.ComponentModel.DataAnnotations;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;


namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Apis;

/// <summary>
/// Wraps a value that may be absent; a new section has a null Value.
/// </summary>
public class PageGa4Section<T>
{
    public T? Value { get; set; }
}

public class GetPageGa4LiveInput : IValidatableObject
{
    [Required]
    public string ContentId { get; set; } = null!;

    [Required]
    public string Language { get; set; } = null!;

    [Required]
    public string PageTitle { get; set; } = string.Empty;

    /// <summary>
    /// Each blank field gets its own error, so one request can yield up to three.
    /// </summary>
    public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (string.IsNullOrWhiteSpace(ContentId))
            yield return new ValidationResult("ContentId is required.", ["ContentId"]);

        if (string.IsNullOrWhiteSpace(Language))
            yield return new ValidationResult("Language is required.", ["Language"]);

        if (string.IsNullOrWhiteSpace(PageTitle))
            yield return new ValidationResult("PageTitle is required.", ["PageTitle"]);
    }
}

public class GetPageGa4LiveBreakdownInput : GetPageGa4LiveInput
{
    [Required]
    public string Dimension { get; set; } = string.Empty;

    [Range(1, 20)]
    public int Limit { get; set; } = 5;

    /// <summary>
    /// Base errors are yielded first. Then the dimension is matched case-insensitively against
    /// RealtimeBreakdownDimensions, and a mismatch produces one error listing every allowed value,
    /// joined with commas.
    /// </summary>
    public override IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        foreach (var validationResult in base.Validate(validationContext))
            yield return validationResult;

        if (!GoogleAnalyticsConstants.PageInsights.RealtimeBreakdownDimensions
            .Contains(Dimension, StringComparer.OrdinalIgnoreCase))
        {
            yield return new ValidationResult(
                "Dimension must be " + string.Join(", ", GoogleAnalyticsConstants.PageInsights.RealtimeBreakdownDimensions) + ".",
                ["Dimension"]);
        }
    }
}

public class PageGa4LiveOverviewModel : PageGa4ResponseModel
{
    /// <summary>
    /// Overview starts as an empty section whose Value is null until it is filled.
    /// </summary>
    public PageGa4Section<PageGa4LiveOverviewValueModel> Overview { get; set; } = new();
}

public class PageGa4LiveOverviewValueModel
{
    public long ActiveUsers { get; set; }

    public long ActiveUsersPreviousMinute { get; set; }

    public long Views { get; set; }

    public long Events { get; set; }

    public long KeyEvents { get; set; }
}
