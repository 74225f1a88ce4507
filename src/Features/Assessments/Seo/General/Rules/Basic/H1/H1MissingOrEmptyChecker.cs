/*
 * Checks the page's first-heading texts from the context and returns one outcome, tested in order.
 * No heading gives Error Missing, and a blank first heading gives Error with the literal key
 * Empty. More than one heading gives Warning MultipleExist, and anything else gives Pass Valid.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.H1;

using CoreConstants = GeneralSeoConstants.Localization;

internal class H1MissingOrEmptyChecker : H1IssueCheckerBase
{
    public override string CheckType => GeneralSeoConstants.CheckTypes.Existence;
    public override int ExecutionOrder => 10;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        if(context.H1.Count == 0)
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                GeneralSeoConstants.Localization.Missing,
                totalMaxScore,
                normalizedPercentage);
        }

        // Only the first heading is tested for blank text, and this runs before the count check.
        // For headings that are blank and Intro, the result is Error Empty, not MultipleExist.
        if(string.IsNullOrWhiteSpace(context.H1.FirstOrDefault()))
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Error,
                "Empty",
                totalMaxScore,
                normalizedPercentage);
        }

        if(context.H1.Count > 1)
        {
            return CreateAssessmentResultTask(
                AssessmentSeverity.Warning,
                GeneralSeoConstants.Localization.MultipleExist,
                totalMaxScore,
                normalizedPercentage);
        }

        return CreateAssessmentResultTask(
            AssessmentSeverity.Pass,
            GeneralSeoConstants.Localization.Valid,
            totalMaxScore,
            normalizedPercentage);
    }
}
