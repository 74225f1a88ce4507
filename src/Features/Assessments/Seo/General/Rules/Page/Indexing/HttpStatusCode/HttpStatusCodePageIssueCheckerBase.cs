/*
 * Base for status code checkers; it fixes their Subject to the HTTP status code subject.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Indexing.HttpStatusCode;

internal abstract class HttpStatusCodePageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => SeoSubjects.HttpStatusCode;
}
