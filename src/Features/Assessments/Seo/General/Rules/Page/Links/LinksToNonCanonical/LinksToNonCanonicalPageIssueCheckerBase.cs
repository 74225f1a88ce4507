/*
 * Gives non-canonical link checkers the subject that ties them to
 * LinksToNonCanonicalPageAssessmentRule.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.LinksToNonCanonical;

internal abstract class LinksToNonCanonicalPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => LinksToNonCanonicalConstants.Subject;
}
