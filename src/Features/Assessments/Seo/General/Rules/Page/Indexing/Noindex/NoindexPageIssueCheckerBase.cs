/*
 * Base for noindex checkers; it fixes their Subject to the noindex subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.Noindex;

internal abstract class NoindexPageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => SeoSubjects.Noindex;
}
