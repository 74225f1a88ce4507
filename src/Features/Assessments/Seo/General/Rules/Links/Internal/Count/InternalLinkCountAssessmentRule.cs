/*
 * Defines the internal-link count rule in the links category with minor impact. It passes all
 * injected checkers to the base class and names only the count check type in CheckTypes.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules.Links.Internal.Count;

internal class InternalLinkCountAssessmentRule : GeneralSeoAssessmentRuleBase
{
    public InternalLinkCountAssessmentRule(IEnumerable<IGeneralSeoIssueChecker> issueCheckers)
        : base(issueCheckers)
    {
    }

    public override string Category => GlobalConstants.Categories.Links;
    public override string Subject => InternalLinkConstants.Subject;
    public override HashSet<string> CheckTypes => [InternalLinkConstants.Count.CheckType];
    public override ImpactWeight ImpactWeight => ImpactWeight.Minor;
}
