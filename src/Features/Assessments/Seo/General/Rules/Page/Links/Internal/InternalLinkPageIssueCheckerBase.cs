/*
 * Gives both internal link checkers the internal link subject, which ties them to
 * InternalLinkPageAssessmentRule.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.Internal;

internal abstract class InternalLinkPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => InternalLinkConstants.Subject;
}
