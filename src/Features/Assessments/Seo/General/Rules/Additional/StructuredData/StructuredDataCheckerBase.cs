/*
 * Fixes the subject shared by the structured-data existence and validation checkers to
 * structuredData.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Additional.StructuredData
{
    internal abstract class StructuredDataCheckerBase : GeneralSeoIssueCheckerBase
    {
        /// <inheritdoc />
        public override string Subject => StructuredDataConstants.Subject;
    }
}
