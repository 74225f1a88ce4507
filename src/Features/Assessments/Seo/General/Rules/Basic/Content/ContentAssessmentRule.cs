/*
 * Defines the content rule in the basic category with high impact, limited to the length check
 * type. The injected checkers go to the base class, and a passing outcome uses the shared Valid
 * key.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Basic.Content;

internal class ContentAssessmentRule : GeneralSeoAssessmentRuleBase
{
    public override HashSet<string> CheckTypes { get; } =
    [
        GeneralSeoConstants.CheckTypes.Length
    ];

    public ContentAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override string Category => GlobalConstants.Categories.Basic;
    public override string Subject => GeneralSeoConstants.Subjects.Content;
    public override ImpactWeight ImpactWeight => ImpactWeight.High;
    public override string SuccessLocalizationKey => GeneralSeoConstants.Localization.Valid;
}
