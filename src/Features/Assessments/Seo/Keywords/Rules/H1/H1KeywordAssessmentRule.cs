/*
 * Declares the basic-category rule that groups target-keyword checkers for the h1 subject with the
 * existence check type, weighted Moderate.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.H1;

internal class H1KeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> pageKeywordIssueCheckers) : TargetKeywordSeoAssessmentRule(pageKeywordIssueCheckers)
{
    public override string Category => "basic";
    public override string Subject => H1KeywordConstants.Subject;
    
    public override HashSet<string> CheckTypes =>
    [
        H1KeywordConstants.Existence.CheckType
    ];
    
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
}
