/*
 * A rule of the target keyword assessment, run by ITargetKeywordSeoAssessor.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Rules;

public interface ITargetKeywordSeoAssessmentRule : IAssessmentRule<TargetKeywordPageAssessmentContext>;
