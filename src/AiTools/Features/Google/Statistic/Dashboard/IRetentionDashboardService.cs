/*
 * Declares three async retention queries: an overview, a cohort view and a user-mix overview. Each
 * takes its own input object and an optional cancellation token, and no call order is declared.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface IRetentionDashboardService
{
    Task<GetRetentionOverviewResponse> GetRetentionOverviewAsync(
        GetRetentionOverviewInput input,
        CancellationToken cancellationToken = default);

    Task<GetRetentionCohortResponse> GetRetentionCohortAsync(
        GetRetentionCohortInput input,
        CancellationToken cancellationToken = default);

    Task<GetRetentionUserMixOverviewResponse> GetRetentionUserMixOverviewAsync(
        GetRetentionUserMixOverviewInput input,
        CancellationToken cancellationToken = default);
}
