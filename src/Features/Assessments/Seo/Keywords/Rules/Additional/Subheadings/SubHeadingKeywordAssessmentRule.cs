/*
 * Declares the subheading keyword rule: a minor-impact SEO rule in the keyword optimization
 * category. Its single "contain" check type comes from SubheadingKeywordConstants, with the same
 * subject and type SubheadingKeywordChecker reports. The base rule receives it along with the
 * injected checkers.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Additional.Subheadings;

internal class SubheadingKeywordAssessmentRule : TargetKeywordSeoAssessmentRule
{
	public static Guid IdValue = new("ff7a7ff9-8d68-4871-9928-8f9bbe4530bf");
	public const string IdRaw = "ff7a7ff9-8d68-4871-9928-8f9bbe4530bf";

	public SubheadingKeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers)
	: base(issueCheckers)
	{ }

	public override Guid Id => IdValue;
	public override AssessmentCategory Category => AssessmentCategory.KeywordOptimization;
	public override string Subject => SubheadingKeywordConstants.Subject;
	public override HashSet<string> CheckTypes => [SubheadingKeywordConstants.Contain.CheckType];
	public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
	public override AssessmentType AssessmentType => AssessmentType.Seo;
}
