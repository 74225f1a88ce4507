/*
 * Base for dead-end page checkers; it fixes their Subject to the dead-end page subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Links.DeadEndPage;

internal abstract class DeadEndPagePageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => SeoSubjects.DeadEndPage;
}
