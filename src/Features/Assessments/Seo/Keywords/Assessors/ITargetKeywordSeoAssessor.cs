/*
 * Runs the target keyword rules over one page and keyword (KeywordSeoAssessmentService).
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.Keywords.Assessors;

public interface ITargetKeywordSeoAssessor : IAssessor<TargetKeywordPageAssessmentContext>;
