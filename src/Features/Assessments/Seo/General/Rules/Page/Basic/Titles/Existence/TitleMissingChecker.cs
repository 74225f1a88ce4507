/*
 * Reports an error when the page has no title and a pass otherwise, always under the key
 * "missing".
 */
using System;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles.Existence;

/// <summary>
/// Checks if a title element is missing from the page.
/// </summary>
internal class TitleMissingChecker : TitlePageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "7ad331f6-c476-461e-91c5-6be519159b12";

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;

    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override AssessmentPriority Priority => AssessmentPriority.High;

    public override string CheckType => "existence";

    /// <summary>
    /// Order 0 puts this check ahead of the multiple-title check (10) and the length check (20).
    /// </summary>
    public override int ExecutionOrder => TitleConstants.ExecutionOrder.MissingCheck;

    public override Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // Only a null title fails. An empty title passes here, and the length checker grades it as
        // length 0.
        AssessmentSeverity severity = context.Title is null
            ? AssessmentSeverity.Error
            : AssessmentSeverity.Pass;

        return CreateAssessmentResultTask(severity, "missing", totalMaxScore, normalizedPercentage);
    }
}
