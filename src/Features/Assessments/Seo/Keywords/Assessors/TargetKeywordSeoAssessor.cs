/*
 * Feeds every injected ITargetKeywordSeoAssessmentRule to AssessorBase, typed for
 * TargetKeywordPageAssessmentContext, and declares keyword optimization as its only assessment
 * category.
 */
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Assessors;

internal class TargetKeywordSeoAssessor : AssessorBase<ITargetKeywordSeoAssessmentRule, TargetKeywordPageAssessmentContext>, ITargetKeywordSeoAssessor
{
	public override HashSet<AssessmentCategory> AssessmentCategories { get; } = [AssessmentCategory.KeywordOptimization];

	public TargetKeywordSeoAssessor(IEnumerable<ITargetKeywordSeoAssessmentRule> assessmentRules)
		: base(assessmentRules) { }
}
