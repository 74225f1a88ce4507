/*
 * Gives Open Graph issue checkers the "openGraph" subject, the same string the Open Graph
 * existence rule uses.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.OpenGraphs
{
    internal abstract class OpenGraphPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
    {
        public override string Subject => "openGraph";
    }
}
