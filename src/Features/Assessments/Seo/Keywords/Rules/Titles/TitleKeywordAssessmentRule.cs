/*
 * Declares the basic-category rule that groups target-keyword checkers for the title subject with
 * the existence check type, weighted High.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Titles;

internal class TitleKeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers) : TargetKeywordSeoAssessmentRule(issueCheckers)
{
    public override string Category => "basic";
    public override string Subject => TitleKeywordConstants.Subject;

    public override HashSet<string> CheckTypes =>
    [
        TitleKeywordConstants.Existence.CheckType
    ];
    
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
}
