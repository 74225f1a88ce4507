/*
 * Gives structured-data checkers the shared "structuredData" subject from StructuredDataConstants.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.StructuredData
{
    internal abstract class StructuredDataPageIssueCheckerBase: GeneralPageSeoIssueCheckerBase
    {
        public override string Subject => StructuredDataConstants.Subject;
    }
}
