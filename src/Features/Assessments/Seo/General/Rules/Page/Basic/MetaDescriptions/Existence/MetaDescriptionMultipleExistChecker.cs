/*
 * Warns when the page holds more than one meta description element and passes otherwise, under the
 * key "multipleExist".
 */
using System;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Extensions;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions.Existence;

/// <summary>
/// Checks if multiple meta description elements exist on the page and warns if more than 1 is found.
/// </summary>
internal class MetaDescriptionMultipleExistChecker : MetaDescriptionPageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "23b4be46-99db-4e89-b88e-5e769e2a71db";

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;

    public override string CheckType => "existence";

    public override int ExecutionOrder => MetaDescriptionConstants.Existence.ExecutionOrder.Multiple;

    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

    public override AssessmentPriority Priority => AssessmentPriority.Medium;

    public override Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // The search covers the whole document, not just head. It matches only a name attribute
        // whose value is exactly "description" in lower case.
        var metaDescriptionNodes = context.Document.DocumentNode.SelectManyNodes("//meta[@name='description']");
        // A null selection makes the comparison false, so zero or one element passes. Absence is
        // left to MetaDescriptionMissingChecker.
        AssessmentSeverity severity = metaDescriptionNodes?.Count > 1
            ? AssessmentSeverity.Warning
            : AssessmentSeverity.Pass;

        return CreateAssessmentResultTask(severity, "multipleExist", totalMaxScore, normalizedPercentage);
    }
}
