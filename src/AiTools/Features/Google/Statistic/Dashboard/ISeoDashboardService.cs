/*
 * Declares two async source queries, one for first-user sources and one for traffic sources, each
 * with its own input type and an optional cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ISeoDashboardService
{
    Task<GetFirstUserSourcesResponse> GetFirstUserSourcesAsync(
        GetFirstUserSourcesInput input,
        CancellationToken cancellationToken = default);

    Task<GetTrafficSourcesResponse> GetTrafficSourcesAsync(
        GetTrafficSourcesInput input,
        CancellationToken cancellationToken = default);
}
