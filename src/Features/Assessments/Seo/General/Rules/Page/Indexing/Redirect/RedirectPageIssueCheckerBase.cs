/*
 * Base for redirect checkers; it fixes their Subject to the redirect subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Redirect;

internal abstract class RedirectPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => SeoSubjects.Redirect;
}
