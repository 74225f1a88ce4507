/*
 * Declares the body-text keyword rule: a moderate-impact SEO rule in the keyword optimization
 * category. Its single "contain" check type comes from ContentKeywordConstants, with the same
 * subject and type ContentKeywordChecker reports. Injected checkers go straight to the base rule.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules.Basic.Content;

internal class ContentKeywordAssessmentRule : TargetKeywordSeoAssessmentRule
{
	public static Guid IdValue = new("188d4787-c0b1-41ca-9600-b6c459506a43");
	public const string IdRaw = "188d4787-c0b1-41ca-9600-b6c459506a43";

	public ContentKeywordAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers)
	: base(issueCheckers)
	{ }

	public override Guid Id => IdValue;
	public override AssessmentCategory Category => AssessmentCategory.KeywordOptimization;
	public override string Subject => ContentKeywordConstants.Subject;
	public override HashSet<string> CheckTypes => [ContentKeywordConstants.Contain.CheckType];
	public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
	public override AssessmentType AssessmentType => AssessmentType.Seo;
}
