/*
 * Fails a page whose robots or googlebot meta tag asks for nofollow, returning an error with
 * details; a page with no such tag, or with one that lacks nofollow, passes. The lookup repeats
 * NoindexChecker's, but here it is private and static.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using HtmlAgilityPack;
using System;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Nofollow;

internal class NofollowChecker : NofollowPageIssueCheckerBase
{
    public const string IdRaw = "e85fd57e-517c-4f38-b6eb-4131c0d3d6b7";

    public static readonly Guid IdValue = new(IdRaw);

    public override Guid Id => IdValue;
    public override string CheckType => SeoIssueCheckTypes.Default;
    public override ImpactWeight ImpactWeight => ImpactWeight.Critical;
    public override AssessmentPriority Priority => AssessmentPriority.Medium;
    public override AssessmentScope Scope => AssessmentScope.Public;

    public override Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore, double normalizedPercentage)
    {
        if(HasNofollowTag(context.Document))
        {
            return CreateAssessmentResultTask(AssessmentSeverity.Error, AssessmentTranslationKeys.Nofollow, totalMaxScore, normalizedPercentage, null, CreateAssessmentDetails(AssessmentTranslationKeys.Nofollow));
        }

        return CreateAssessmentResultTask(AssessmentSeverity.Pass, AssessmentTranslationKeys.Valid, totalMaxScore, normalizedPercentage); 
    }

    private static bool HasNofollowTag(HtmlDocument doc)
    {
        // Reads just the first robots or googlebot meta tag, so a nofollow placed in a later tag
        // of either name is missed.
        var robotsMetaTag = doc.DocumentNode.SelectSingleNode("//meta[@name='robots' or @name='googlebot']");
        if(robotsMetaTag == null)
        {
            return false;
        }

        // The content is lowercased before matching, so "NoFollow" or "noindex, NOFOLLOW" fails
        // the page.
        var content = robotsMetaTag.GetAttributeValue("content", "");
        return content.ToLower().Contains("nofollow");
    }
}
