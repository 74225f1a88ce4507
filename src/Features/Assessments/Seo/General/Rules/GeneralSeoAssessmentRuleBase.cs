/*
 * Binds the generic rule base to general SEO checkers and their context, so derived rules only
 * declare category, subject and weight.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

internal abstract class GeneralSeoAssessmentRuleBase : AssessmentRuleBase<IGeneralSeoIssueChecker, GeneralSeoPageAssessmentContext>, IGeneralSeoAssessmentRule
{
    protected GeneralSeoAssessmentRuleBase(IEnumerable<IGeneralSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }
}
