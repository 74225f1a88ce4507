/*
 * Warns when the HTML holds more than one meta element whose name attribute equals description,
 * found at any depth. A null collection, no match or a single match gives Pass, and the result
 * always uses the MultipleExist key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.MetaDescriptions.Existence;

using Dorvatix.CMS.AiAssistant.Extensions;

using HtmlAgilityPack;

using static GeneralSeoConstants.Localization;

internal class MetaDescriptionMultipleExistChecker : MetaDescriptionIssueCheckerBase
{
    public override string CheckType => GeneralSeoConstants.CheckTypes.Existence;
    public override int ExecutionOrder => 20;
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;

    public override Task<AssessmentResult> CheckAsync(
        GeneralSeoPageAssessmentContext context,
        int totalMaxScore,
        double normalizedPercentage)
    {
        // The XPath compares the attribute value exactly, so a differently cased value is not
        // counted.
        HtmlNodeCollection metaDescriptions = context.Document.DocumentNode.SelectManyNodes("//meta[@name='description']");
        AssessmentSeverity severity = metaDescriptions is not null && metaDescriptions.Count > 1
            ? AssessmentSeverity.Warning
            : AssessmentSeverity.Pass;
        return CreateAssessmentResultTask(severity, MultipleExist, totalMaxScore, normalizedPercentage);
    }
}
