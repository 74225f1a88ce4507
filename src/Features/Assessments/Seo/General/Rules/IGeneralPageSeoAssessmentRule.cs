/*
 * A rule of the general page SEO assessment, run by IGeneralPageSeoAssessor.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

public interface IGeneralPageSeoAssessmentRule : IAssessmentRule<GeneralPageSeoAssessmentContext>;
