/*
 * Declares six async social traffic queries: an overview, a trend, and breakdowns by network,
 * campaign, landing page and device. Each method has its own input and response types, so a caller
 * can load the panels separately and in any order.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ISocialDashboardService
{
    /// <summary>
    /// Omitting the token passes default, which equals CancellationToken.None, so the caller cannot
    /// cancel that call.
    /// </summary>
    Task<GetSocialTrafficResponse> GetSocialTrafficOverviewAsync(
        GetSocialTrafficInput input,
        CancellationToken cancellationToken = default);

    Task<GetSocialTrafficTrendResponse> GetSocialTrafficTrendAsync(
        GetSocialTrafficTrendInput input,
        CancellationToken cancellationToken = default);

    Task<GetSocialTrafficByNetworkResponse> GetSocialTrafficByNetworkAsync(
        GetSocialTrafficByNetworkInput input,
        CancellationToken cancellationToken = default);

    Task<GetTopSocialCampaignsResponse> GetTopSocialCampaignsAsync(
        GetTopSocialCampaignsInput input,
        CancellationToken cancellationToken = default);

    Task<GetTopSocialLandingPagesResponse> GetTopSocialLandingPagesAsync(
        GetTopSocialLandingPagesInput input,
        CancellationToken cancellationToken = default);

    Task<GetSocialTrafficByDeviceResponse> GetSocialTrafficByDeviceAsync(
        GetSocialTrafficByDeviceInput input,
        CancellationToken cancellationToken = default);
}
