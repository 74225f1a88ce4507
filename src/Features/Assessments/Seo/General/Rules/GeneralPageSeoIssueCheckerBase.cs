/*
 * Base for checkers that inspect a single page. Each subclass turns the page context, the rule's
 * total max score and a normalized percentage into one assessment result.
 */
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.Features.Assessments.Seo.General.Rules;

internal abstract class GeneralPageSeoIssueCheckerBase : IssueCheckerBase, IGeneralPageSeoIssueChecker
{
    public abstract Task<AssessmentResult> CheckAsync(GeneralPageSeoAssessmentContext context, int totalMaxScore,
        double normalizedPercentage);
}
