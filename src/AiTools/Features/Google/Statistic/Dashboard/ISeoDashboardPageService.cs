/*
 * Declares two async page queries, one for per-page statistics and one for top trending pages,
 * each taking its own input object and an optional cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ISeoDashboardPageService
{
    Task<GetDashboardPageStatisticResponse> GetPageStatisticsAsync(
        GetDashboardPageStatisticInput input,
        CancellationToken cancellationToken = default);

    Task<GetTopTrendingPagesResponse> GetTopTrendingPagesAsync(
        GetTopTrendingPagesInput input,
        CancellationToken cancellationToken = default);
}
