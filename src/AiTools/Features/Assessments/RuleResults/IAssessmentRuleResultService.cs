/*
 * Declares three cancellable queries over assessment rule results: a list, a summary, and the
 * pages affected by a rule. Each takes its own request type and returns its own response or model,
 * and the token defaults to none.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.RuleResults;

public interface IAssessmentRuleResultService
{
    Task<ListAssessmentRuleResultsResponse> ListAsync(
        ListAssessmentRuleResultsRequest request,
        CancellationToken cancellationToken = default);

    Task<AssessmentRuleResultSummaryModel> GetSummaryAsync(
        GetAssessmentRuleResultSummaryRequest request,
        CancellationToken cancellationToken = default);

    Task<ListAssessmentRuleAffectedPagesResponse> ListAffectedPagesAsync(
        ListAssessmentRuleAffectedPagesRequest request,
        CancellationToken cancellationToken = default);
}
