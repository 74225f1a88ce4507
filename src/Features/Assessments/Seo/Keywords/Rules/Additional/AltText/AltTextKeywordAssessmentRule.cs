/*
 * Declares the image alt text keyword rule: a minor-impact SEO rule in the keyword optimization
 * category. Its single "contain" check type comes from AltTextKeywordConstants, with the same
 * subject and type AltTextKeywordChecker reports. Injected checkers go to the base rule.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Additional.AltText;

internal class AltTextKeywordAssessmentRule : TargetKeywordSeoAssessmentRule
{
	public static Guid IdValue = new("574a01a0-7059-430b-9593-0413d38ab3cb");
	public const string IdRaw = "574a01a0-7059-430b-9593-0413d38ab3cb";

	public AltTextKeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers)
	: base(issueCheckers)
	{ }

	public override Guid Id => IdValue;
	public override AssessmentCategory Category => AssessmentCategory.KeywordOptimization;
	public override string Subject => AltTextKeywordConstants.Subject;
	public override HashSet<string> CheckTypes => [AltTextKeywordConstants.Contain.CheckType];
	public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
	public override AssessmentType AssessmentType => AssessmentType.Seo;
}
