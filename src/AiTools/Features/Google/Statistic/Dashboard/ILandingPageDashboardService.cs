/*
 * Declares landing page dashboard reads for overview, performance, trend and distribution, each
 * returning its Response directly. IGoogleAnalyticsDataService has namesakes for all four plus a
 * landing page overview trend with no counterpart here.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ILandingPageDashboardService
{
    Task<GetLandingPageOverviewResponse> GetLandingPageOverviewAsync(GetLandingPageOverviewInput input, CancellationToken cancellationToken = default);
    Task<GetLandingPagePerformanceResponse> GetLandingPagePerformanceAsync(GetLandingPagePerformanceInput input, CancellationToken cancellationToken = default);
    Task<GetLandingPageTrendResponse> GetLandingPageTrendAsync(GetLandingPageTrendInput input, CancellationToken cancellationToken = default);
    Task<GetLandingPageDistributionResponse> GetLandingPageDistributionAsync(GetLandingPageDistributionInput input, CancellationToken cancellationToken = default);
}
