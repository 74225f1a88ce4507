/*
 * Declares the title keyword rule: a high-impact SEO rule in the keyword optimization category.
 * Its subject and single "contain" check type come from TitleKeywordConstants, the same values
 * TitleKeywordChecker reports. The injected checkers are handed to the base rule unchanged.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Titles;

internal class TitleKeywordAssessmentRule : TargetKeywordSeoAssessmentRule
{
	public static Guid IdValue = new("77a5b7a4-c56c-4fa3-ae3f-af6f0d209342");
	public const string IdRaw = "77a5b7a4-c56c-4fa3-ae3f-af6f0d209342";

	public TitleKeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers)
	: base(issueCheckers)
	{ }

	public override Guid Id => IdValue;
	public override AssessmentCategory Category => AssessmentCategory.KeywordOptimization;
	public override string Subject => TitleKeywordConstants.Subject;
	public override HashSet<string> CheckTypes => [TitleKeywordConstants.Contain.CheckType];
	public override ImpactWeight ImpactWeight => ImpactWeight.High;
	public override AssessmentType AssessmentType => AssessmentType.Seo;
}
