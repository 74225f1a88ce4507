/*
 * Shared base for the internal-link checkers; it only fixes their Subject to the internal-link
 * subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links.Internal;

internal abstract class InternalLinkIssueCheckerBase : GeneralSeoIssueCheckerBase
{
    public override string Subject => InternalLinkConstants.Subject;
}
