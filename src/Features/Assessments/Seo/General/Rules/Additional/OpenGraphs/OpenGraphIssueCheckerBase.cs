/*
 * Sets the subject openGraph for every Open Graph checker derived from this base.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.OpenGraphs
{
    internal abstract class OpenGraphIssueCheckerBase : GeneralSeoIssueCheckerBase
    {
        /// <inheritdoc />
        public override string Subject => "openGraph";
    }
}
