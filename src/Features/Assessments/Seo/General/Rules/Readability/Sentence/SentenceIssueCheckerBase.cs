/*
 * Gives every sentence checker the subject "sentence" and an empty check type.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Readability.Sentence;

internal abstract class SentenceIssueCheckerBase : GeneralSeoIssueCheckerBase
{
    public override string Subject => "sentence";
    public override string CheckType => string.Empty;
}
