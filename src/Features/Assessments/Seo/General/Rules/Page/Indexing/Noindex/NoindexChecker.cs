/*
 * Fails a page whose robots or googlebot meta tag asks for noindex, returning an error with
 * details, and passes every other page, including one with no such tag.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using HtmlAgilityPack;
using System;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Noindex;

internal class NoindexChecker : NoindexPageIssueCheckerBase
{
    public const string IdRaw = "32afd0e6-3d85-4337-b57d-b176978c54c5";

    public static readonly Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override string CheckType => SeoIssueCheckTypes.Default;
    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentPriority Priority => AssessmentPriority.Critical;
    public override AssessmentScope Scope => AssessmentScope.Public;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        if(HasNoIndexTag(context.Document))
        {
            return CreateAssessmentResultTask(AssessmentSeverity.Error, AssessmentTranslationKeys.Noindex, totalMaxScore, normalizedPercentage, null, CreateAssessmentDetails(AssessmentTranslationKeys.Noindex));
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, AssessmentTranslationKeys.Valid, totalMaxScore, normalizedPercentage);
    }

    public bool HasNoIndexTag(HtmlDocument doc)
    {
        // Only the first matching tag in document order is read, so a second robots or googlebot
        // tag is ignored; the XPath compares the name value case-sensitively, so name="Robots" is
        // not found.
        var robotsMetaTag = doc.DocumentNode.SelectSingleNode("//meta[@name='robots' or @name='googlebot']");

        if(robotsMetaTag == null)
        {
            return false;
        }
            
        // A missing content attribute reads as empty and passes; lowercasing makes the test
        // case-insensitive, e.g. "NOINDEX, FOLLOW" matches.
        var content = robotsMetaTag.GetAttributeValue("content", "");
        return content.ToLower().Contains("noindex");
    }
}
