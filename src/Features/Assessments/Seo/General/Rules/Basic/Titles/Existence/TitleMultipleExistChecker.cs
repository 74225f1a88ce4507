/*
 * Warns when the HTML document holds more than one title element, found at any depth by the XPath
 * //title. A null collection, no match or a single match all give Pass, and the result always uses
 * the MultipleExist key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Titles.Existence;

using Dorvatix.CMS.AiAssistant.Extensions;

using HtmlAgilityPack;

using static Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.GeneralSeoConstants.Localization;

internal class TitleMultipleExistChecker : TitleIssueCheckerBase
{
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    public override string CheckType => GeneralSeoConstants.CheckTypes.Existence;
    public override int ExecutionOrder => 10;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        HtmlNodeCollection titles = context.Document.DocumentNode.SelectManyNodes("//title");
        // Example: two title elements give Warning.
        AssessmentSeverity severity = titles is not null && titles.Count > 1
            ? AssessmentSeverity.Warning
            : AssessmentSeverity.Pass;
        return CreateAssessmentResultTask(severity, MultipleExist, totalMaxScore, normalizedPercentage);
    }
}
