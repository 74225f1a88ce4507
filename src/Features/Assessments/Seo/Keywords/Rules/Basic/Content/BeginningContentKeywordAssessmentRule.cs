/*
 * Declares the opening-text keyword rule: a moderate-impact SEO rule in the keyword optimization
 * category. Its single "contain" check type comes from BeginningContentKeywordConstants, the same
 * pair BeginningContentKeywordChecker reports. Injected checkers go to the base rule unchanged.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Content;

internal class BeginningContentKeywordAssessmentRule : TargetKeywordSeoAssessmentRule
{
	public static Guid IdValue = new("66a08b5e-96ee-4226-af21-3f5e2a22ebc4");
	public const string IdRaw = "66a08b5e-96ee-4226-af21-3f5e2a22ebc4";

	public BeginningContentKeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers)
	: base(issueCheckers)
	{ }

	public override Guid Id => IdValue;
	public override AssessmentCategory Category => AssessmentCategory.KeywordOptimization;
	public override string Subject => BeginningContentKeywordConstants.Subject;
	public override HashSet<string> CheckTypes => [BeginningContentKeywordConstants.Contain.CheckType];
	public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
	public override AssessmentType AssessmentType => AssessmentType.Seo;
}
