/*
 * Base for nofollow checkers; it fixes their Subject to the nofollow subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Nofollow;

internal abstract class NofollowPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => SeoSubjects.Nofollow;
}
