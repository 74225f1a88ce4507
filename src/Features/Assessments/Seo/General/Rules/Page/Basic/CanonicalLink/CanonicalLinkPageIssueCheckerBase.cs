/*
 * Gives canonical-link issue checkers the subject "canonicalLink", matching the canonical link
 * rule.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Basic.CanonicalLink
{
    internal abstract class CanonicalLinkPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
    {
        public override string Subject => "canonicalLink";
    }
}
