/*
 * Declares ten async traffic acquisition queries: an overview, a time distribution, trends,
 * performance and distribution views for both channels and source/medium pairs, and top referrers
 * and search engines. Every method has its own input and response type and an optional
 * cancellation token. The interface declares no call order and no shared state, so a caller can
 * request any subset of panels in parallel.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ITrafficAcquisitionDashboardService
{
    Task<GetTrafficAcquisitionOverviewResponse>
        GetTrafficAcquisitionOverviewAsync(
            GetTrafficAcquisitionOverviewInput input,
            CancellationToken cancellationToken = default);

    /// <summary>
    /// The time distribution has an input type separate from the overview, so its filters can
    /// differ from the overview's even when both feed the same screen.
    /// </summary>
    Task<GetTrafficTimeDistributionResponse>
        GetTrafficTimeDistributionAsync(
            GetTrafficTimeDistributionInput input,
            CancellationToken cancellationToken = default);

    /// <summary>
    /// Channel and source/medium views come as parallel trend, performance and distribution
    /// members. Each member of a pair has its own input and response types, so changing one leaves
    /// its twin's signature as it is.
    /// </summary>
    Task<GetTrafficAcquisitionChannelTrendResponse>
        GetTrafficAcquisitionChannelTrendAsync(
            GetTrafficAcquisitionChannelTrendInput input,
            CancellationToken cancellationToken = default);

    Task<GetTrafficAcquisitionSourceMediumTrendResponse>
        GetTrafficAcquisitionSourceMediumTrendAsync(
            GetTrafficAcquisitionSourceMediumTrendInput input,
            CancellationToken cancellationToken = default);

    Task<GetTrafficAcquisitionChannelPerformanceResponse>
        GetTrafficAcquisitionChannelPerformanceAsync(
            GetTrafficAcquisitionChannelPerformanceInput input,
            CancellationToken cancellationToken = default);

    Task<GetTrafficAcquisitionSourceMediumPerformanceResponse>
        GetTrafficAcquisitionSourceMediumPerformanceAsync(
            GetTrafficAcquisitionSourceMediumPerformanceInput input,
            CancellationToken cancellationToken = default);

    Task<GetTrafficAcquisitionSourceMediumDistributionResponse>
        GetTrafficAcquisitionSourceMediumDistributionAsync(
            GetTrafficAcquisitionSourceMediumDistributionInput input,
            CancellationToken cancellationToken = default);

    Task<GetTrafficAcquisitionChannelDistributionResponse>
        GetTrafficAcquisitionChannelDistributionAsync(
            GetTrafficAcquisitionChannelDistributionInput input,
            CancellationToken cancellationToken = default);

    /// <summary>
    /// Top referrers and top search engines are two separate calls with distinct inputs, not a
    /// single method with a filter argument.
    /// </summary>
    Task<GetTrafficAcquisitionTopReferrersResponse>
        GetTrafficAcquisitionTopReferrersAsync(
            GetTrafficAcquisitionTopReferrersInput input,
            CancellationToken cancellationToken = default);

    Task<GetTrafficAcquisitionTopSearchEnginesResponse>
        GetTrafficAcquisitionTopSearchEnginesAsync(
            GetTrafficAcquisitionTopSearchEnginesInput input,
            CancellationToken cancellationToken = default);
}
