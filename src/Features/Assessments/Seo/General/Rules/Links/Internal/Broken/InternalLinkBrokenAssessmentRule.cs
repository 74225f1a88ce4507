/*
 * Defines the broken internal-link rule in the links category with minor impact. It passes all
 * injected checkers to the base class and names only the broken check type in CheckTypes.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links.Internal.Broken;

internal class InternalLinkBrokenAssessmentRule : GeneralSeoAssessmentRuleBase
{
    public InternalLinkBrokenAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override string Category => GlobalConstants.Categories.Links;
    public override string Subject => InternalLinkConstants.Subject;
    public override HashSet<string> CheckTypes => [InternalLinkConstants.Broken.CheckType];
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
}
