/*
 * Reports the title as missing only when it is null, giving Error, and otherwise gives Pass; both
 * outcomes use the Missing key. An empty title string passes here and is graded as length 0 by the
 * length checker. Its ExecutionOrder of 0 is the lowest among the title checkers.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Titles.Existence;

internal class TitleMissingChecker : TitleIssueCheckerBase
{
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override string CheckType => GeneralSeoConstants.CheckTypes.Existence;
    public override int ExecutionOrder => 0;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        var severity = context.Title == null
            ? AssessmentSeverity.Error
            : AssessmentSeverity.Pass;

        return CreateAssessmentResultTask(
            severity,
            GeneralSeoConstants.Localization.Missing,
            totalMaxScore,
            normalizedPercentage);
    }
}
