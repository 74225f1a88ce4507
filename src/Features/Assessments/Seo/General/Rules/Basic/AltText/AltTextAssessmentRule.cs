/*
 * Defines the alt-text rule in the basic category with moderate impact. It passes the injected
 * checkers to the base class and sets no CheckTypes of its own, and a passing outcome uses the
 * shared Valid key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.AltText;

internal class AltTextAssessmentRule : GeneralSeoAssessmentRuleBase
{
    public AltTextAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override string Category => GlobalConstants.Categories.Basic;
    public override string Subject => GeneralSeoConstants.Subjects.AltText;
    public override ImpactWeight ImpactWeight => ImpactWeight.Moderate;
    public override string SuccessLocalizationKey => GeneralSeoConstants.Localization.Valid;
}
