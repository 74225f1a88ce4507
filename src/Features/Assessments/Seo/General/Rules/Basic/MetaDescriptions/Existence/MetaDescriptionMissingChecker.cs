/*
 * Reports the meta description as missing only when it is null, giving Error, and otherwise gives
 * Pass; both outcomes use the Missing key. An empty or whitespace string passes here, and the
 * length checker reports that case as Empty.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.MetaDescriptions.Existence;

internal class MetaDescriptionMissingChecker : MetaDescriptionIssueCheckerBase
{
    public override string CheckType => GeneralSeoConstants.CheckTypes.Existence;
    public override int ExecutionOrder => 10;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        var severity = context.MetaDescription == null
            ? AssessmentSeverity.Error
            : AssessmentSeverity.Pass;

        return CreateAssessmentResultTask(
            severity,
            GeneralSeoConstants.Localization.Missing,
            totalMaxScore,
            normalizedPercentage);
    }
}
