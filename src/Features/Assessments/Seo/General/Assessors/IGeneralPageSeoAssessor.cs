/*
 * Runs the general page SEO rules over one page (GeneralSeoAssessmentService).
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Assessors;

public interface IGeneralPageSeoAssessor : IAssessor<GeneralPageSeoAssessmentContext>;
