/*
 * Base for general page SEO rules. It binds the shared rule machinery to page SEO issue checkers
 * and to the page assessment context, and hands the injected checkers straight to that base.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

internal abstract class GeneralPageSeoAssessmentRuleBase : AssessmentRuleBase<IGeneralPageSeoIssueChecker, GeneralPageSeoAssessmentContext>, IGeneralPageSeoAssessmentRule
{
    protected GeneralPageSeoAssessmentRuleBase(IEnumerable<IGeneralPageSeoIssueChecker> issueCheckers) : base(
        issueCheckers)
    {
    }
}
