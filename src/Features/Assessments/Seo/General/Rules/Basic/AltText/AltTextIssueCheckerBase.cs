/*
 * Shared base for the alt-text checkers; it only fixes their Subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.AltText;

internal abstract class AltTextIssueCheckerBase : GeneralSeoIssueCheckerBase
{
    public override string Subject => GeneralSeoConstants.Subjects.AltText;
}
