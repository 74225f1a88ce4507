/*
 * Reports an error when the page has no meta description at all, with details pointing at the
 * content property to fill in. Otherwise it reports a pass. Both outcomes use the key "missing".
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Configuration;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.MetaDescriptions.Existence;

/// <summary>
/// Checks if a meta description is missing from the page.
/// </summary>
internal class MetaDescriptionMissingChecker : MetaDescriptionPageIssueCheckerBase
{
    /// <summary>
    /// The raw identifier string for this check.
    /// </summary>
    public const string IdRaw = "e21204d1-eb33-41ff-a32a-b4325cfa8169";

    /// <summary>
    /// The unique identifier for this check.
    /// </summary>
    public static Guid IdValue = new(IdRaw);

    public MetaDescriptionMissingChecker(DorvatixOptions options) => Options = options;

    public override Guid Id => IdValue;

    public override string CheckType => "existence";

    public override int ExecutionOrder => MetaDescriptionConstants.Existence.ExecutionOrder.Missing;

    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override AssessmentPriority Priority => AssessmentPriority.High;

    public DorvatixOptions Options { get; }

    public override Task<AssessmentResult> CheckAsync(
        GeneralPageSeoAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // Only null counts as missing. An empty or blank description passes here, and the length
        // checker reports it as "empty".
        AssessmentSeverity severity = context.MetaDescription is null
            ? AssessmentSeverity.Error
            : AssessmentSeverity.Pass;

        // A pass carries no details. Only the failure points the editor at the property.
        if (severity == AssessmentSeverity.Pass)
        {
            return CreateAssessmentResultTask(severity, "missing", totalMaxScore, normalizedPercentage);
        }

        IEnumerable<AssessmentDetail> details = CreateAssessmentDetails(context, "missing");
        return CreateAssessmentResultTask(severity, "missing", totalMaxScore, normalizedPercentage, details: details);
    }
}
