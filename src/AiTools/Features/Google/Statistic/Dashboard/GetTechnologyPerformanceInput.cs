/*
 * Shared paged input for the browser, operating system and screen resolution lists. It requires a
 * site mapping, carries a period and defaults to sorting by sessions in descending order. Any
 * other sort field is rejected unless it equals the dimension named by the concrete subclass,
 * which supplies only that name.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using EPiServer.ServiceLocation;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.Services;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public abstract class GetTechnologyPerformanceInput : GoogleAnalyticsPagedInput, IValidatableObject
{
    /// <summary>
    /// Required makes a missing value a validation error. NotNull on the getter tells nullable
    /// analysis that the value is present once validation has passed.
    /// </summary>
    [Required] public Guid? SiteMappingId { [return: NotNull] get; set; }

    public PeriodLength Period { get; set; }

    public override string SortBy { get; set; } = "sessions";

    public override bool SortDesc { get; set; } = true;

    protected abstract string DimensionName { get; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Matching is ordinal and case-sensitive. For GetTopBrowsersInput, "browser" and "value"
        // pass, while "operatingSystem" or "Sessions" fail.
        if (string.IsNullOrEmpty(SortBy) ||
            SortBy is "sessions" or "value" ||
            SortBy == DimensionName)
        {
            yield break;
        }

        yield return new ValidationResult(
            "SortBy is not supported for technology performance reporting.",
            new []{ nameof(SortBy) });
    }
}

public class GetTopBrowsersInput : GetTechnologyPerformanceInput
{
    protected override string DimensionName => "browser";
}

public class GetOperatingSystemsInput : GetTechnologyPerformanceInput
{
    protected override string DimensionName => "operatingSystem";
}

public class GetScreenResolutionsInput : GetTechnologyPerformanceInput
{
    protected override string DimensionName => "screenResolution";
}
