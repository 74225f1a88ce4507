/*
 * Query input for the paged performance list, adding a required site mapping, a period and a
 * default sort of sessions descending to the shared paged input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;
public class GetLandingPagePerformanceInput : GoogleAnalyticsPagedInput, IValidatableObject
{
    [Required]
    public Guid? SiteMappingId { [return: NotNull] get; set; }
    public override string? SortBy { get; set; } = "sessions";
    public override bool SortDesc { get; set; } = true;
    public PeriodLength Period { get; set; }
    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // Contains uses default string equality, so matching is exact and case-sensitive:
        // "Sessions" fails, and so does a null SortBy, each yielding one error on SortBy.
        var validSorts = new[] { "landingPage", "activeUsers", "sessions", "newUsers", "engagementRate", "keyEvents", "totalRevenue", "averageSessionDuration", "sessionKeyEventRate", "purchaseRevenue" };
        if (!validSorts.Contains(SortBy))
        {
            yield return new ValidationResult($"SortBy is not supported for landing page reporting.", new[] { nameof(SortBy) });
        }
    }
}
