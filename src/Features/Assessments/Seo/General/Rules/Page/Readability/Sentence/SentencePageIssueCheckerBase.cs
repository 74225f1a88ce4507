/*
 * Shared base that gives every sentence checker the sentence subject and an empty check type.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Readability.Sentence;

internal abstract class SentencePageIssueCheckerBase : GeneralPageSeoIssueCheckerBase
{
    public override string Subject => SentenceConstants.Subject;
    public override string CheckType => string.Empty;
}
