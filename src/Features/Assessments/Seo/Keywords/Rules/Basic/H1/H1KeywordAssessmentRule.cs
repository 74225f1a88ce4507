/*
 * Declares the main-heading keyword rule: a moderate-impact SEO rule in the keyword optimization
 * category. Its single "contain" check type comes from H1KeywordConstants and matches what
 * H1KeywordChecker reports. Its injected checkers pass to the base rule.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.H1;

internal class H1KeywordAssessmentRule : TargetKeywordSeoAssessmentRule
{
	public static Guid IdValue = new("34b0fa80-bb43-483a-b3ad-9d7f327486c8");
	public const string IdRaw = "34b0fa80-bb43-483a-b3ad-9d7f327486c8";

	public H1KeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> pageKeywordIssueCheckers)
		: base(pageKeywordIssueCheckers)
	{ }

	public override Guid Id => IdValue;
	public override AssessmentCategory Category => AssessmentCategory.KeywordOptimization;
	public override string Subject => H1KeywordConstants.Subject;
	public override HashSet<string> CheckTypes => [H1KeywordConstants.Contain.CheckType];
	public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
	public override AssessmentType AssessmentType => AssessmentType.Seo;
}
