/*
 * Binds the generic assessment rule base to target-keyword checkers and contexts for concrete
 * keyword rules.
 */
using System.Collections.Generic;
using Dorvatix.CMS.AiAssistant.Data.Types;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules;

internal abstract class TargetKeywordSeoAssessmentRule
    : AssessmentRuleBase<ITargetKeywordSeoIssueChecker, TargetKeywordPageAssessmentContext>, ITargetKeywordSeoAssessmentRule
{
    protected TargetKeywordSeoAssessmentRule(IEnumerable<ITargetKeywordSeoIssueChecker> issueCheckers) : base(issueCheckers)
    {
    }
}
