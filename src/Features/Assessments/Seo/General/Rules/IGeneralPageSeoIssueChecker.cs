/*
 * A checker of the general page SEO assessment; the rules collect the registered ones and pick
 * theirs by Subject and CheckType.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

public interface IGeneralPageSeoIssueChecker : IIssueChecker<GeneralPageSeoAssessmentContext>;
