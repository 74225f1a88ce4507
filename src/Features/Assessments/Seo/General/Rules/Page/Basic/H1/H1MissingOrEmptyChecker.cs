/*
 * Grades the page's H1 headings in a fixed order. No heading is an error, a blank first heading is
 * an error, several headings give a warning, and one non-blank heading passes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.H1;

/// <summary>
/// Checks if an H1 heading is missing or empty.
/// </summary>
internal class H1MissingOrEmptyChecker : H1PageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "3035441a-6fac-4f8e-bec8-b87ba9c7661b";

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;

    public override string CheckType => "existence";

    public override int ExecutionOrder => H1Constants.Existence.ExecutionOrder.Missing;

    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override AssessmentPriority Priority => AssessmentPriority.High;

    public override Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // An empty list is reported as "missing" before any content is read.
        if (context.H1.Count == 0)
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                "missing",
                totalMaxScore,
                normalizedPercentage);
        }

        // Only the first heading is tested for blankness. Headings "Intro" and "" give the
        // multiple-heading warning, while "" and "Intro" give an error.
        string? h1Content = context.H1.FirstOrDefault();
        if (string.IsNullOrWhiteSpace(h1Content))
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                "Empty",
                totalMaxScore,
                normalizedPercentage);
        }

        // This is reached only when the first heading has text, so an empty first heading is
        // reported as empty rather than as a duplicate.
        if (context.H1.Count > 1)
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Warning,
                "multipleExist",
                totalMaxScore,
                normalizedPercentage);
        }

        // Exactly one heading with text.
        return CreateAssessmentResultTask(
            AssessmentSeverity.Pass,
            "valid",
            totalMaxScore,
            normalizedPercentage);
    }
}
