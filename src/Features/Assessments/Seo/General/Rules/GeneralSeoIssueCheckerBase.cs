/*
 * Fixes the context type to the general SEO context for every general SEO checker.
 */
namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

internal abstract class GeneralSeoIssueCheckerBase : PageIssueCheckerBase<GeneralSeoPageAssessmentContext>, IGeneralSeoIssueChecker;
