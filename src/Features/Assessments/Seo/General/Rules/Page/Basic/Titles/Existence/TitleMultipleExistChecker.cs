/*
 * Warns when the page head holds more than one title element and passes otherwise, under the key
 * "multipleExist".
 */
using System;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.Titles.Existence;

/// <summary>
/// Checks if multiple title elements exist on the page and warns if more than 1 is found.
/// </summary>
internal class TitleMultipleExistChecker : TitlePageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "60ef8156-67ee-4102-8d47-97818f00594f";

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;

    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

    public override AssessmentPriority Priority => AssessmentPriority.Medium;

    public override string CheckType => "existence";

    public override int ExecutionOrder => TitleConstants.ExecutionOrder.MultipleExistCheck;

    public override Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // The absolute path counts only title elements that are direct children of head inside the
        // root html element. Titles elsewhere, such as inside the body, are ignored.
        var titleNodes = context.Document.DocumentNode.SelectManyNodes("/html/head/title");
        // A null selection makes the comparison false, so zero titles and one title both pass. A
        // missing title is left to TitleMissingChecker.
        AssessmentSeverity severity = titleNodes?.Count > 1
            ? AssessmentSeverity.Warning
            : AssessmentSeverity.Pass;

        return CreateAssessmentResultTask(severity, "multipleExist", totalMaxScore, normalizedPercentage);
    }
}
