/*
 * Shared base for the first-heading checkers; it only fixes their Subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.H1;

internal abstract class H1IssueCheckerBase : GeneralSeoIssueCheckerBase
{
    public override string Subject => GeneralSeoConstants.Subjects.H1;
}
