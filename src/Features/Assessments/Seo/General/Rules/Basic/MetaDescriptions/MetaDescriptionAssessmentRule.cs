/*
 * Defines the meta-description rule in the basic category with high impact, covering the existence
 * and length check types. The injected checkers go to the base class, and a passing outcome uses
 * the shared Valid key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.MetaDescriptions;

internal class MetaDescriptionAssessmentRule : GeneralSeoAssessmentRuleBase
{
    public override HashSet<string> CheckTypes { get; } =
    [
        GeneralSeoConstants.CheckTypes.Existence,
        GeneralSeoConstants.CheckTypes.Length
    ];

    public MetaDescriptionAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override string Category => GlobalConstants.Categories.Basic;
    public override string Subject => GeneralSeoConstants.Subjects.MetaDescription;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override string SuccessLocalizationKey => GeneralSeoConstants.Localization.Valid;
}
