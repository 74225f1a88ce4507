/*
 * Declares the page SEO rule for content freshness: a low-impact rule in the additional SEO
 * category. Its CheckTypes set holds only ContentFreshnessChecker's check type value, which ties
 * the rule to that checker. It passes the injected issue checkers to its base.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Page.Additional.ContentFreshness;

internal class ContentFreshnessPageAssessmentRule : GeneralPageSeoAssessmentRuleBase
{
    public const string IdRaw = "ff34278e-0b39-4a13-9049-94be3a2065da";
    public static Guid IdValue = new(IdRaw);

    public override HashSet<string> CheckTypes { get; } = [ContentFreshnessChecker.CheckTypeValue];

    public ContentFreshnessPageAssessmentRule(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }

    public override Guid Id => IdValue;
    public override AssessmentCategory Category => AssessmentCategory.SeoAdditional;
    public override string Subject => "contentFreshness";
    public override ImpactWeight ImpactWeight => ImpactWeight.Low;
    public override AssessmentType AssessmentType => AssessmentType.Seo;
    public override string SuccessLocalizationKey => "valid";
}
