/*
 * Defines the first-heading rule in the basic category with high impact, limited to the existence
 * check type. The injected checkers go to the base class, and a passing outcome uses the shared
 * Valid key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.H1;

internal class H1ExistenceAssessmentRule : GeneralSeoAssessmentRuleBase
{
    public H1ExistenceAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override string Category => GlobalConstants.Categories.Basic;
    public override string Subject => GeneralSeoConstants.Subjects.H1;
    public override HashSet<string> CheckTypes => [GeneralSeoConstants.CheckTypes.Existence];
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override string SuccessLocalizationKey => GeneralSeoConstants.Localization.Valid;
}
