/*
 * Declares demographic dashboard reads for overview, trend, distribution and performance, each
 * returning its Response directly rather than in Result. Each has a namesake in
 * IGoogleAnalyticsDataService, which also offers a demographic overview trend with no counterpart
 * here.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface IDemographicDashboardService
{
    Task<GetDemographicOverviewResponse> GetDemographicOverviewAsync(GetDemographicOverviewInput input, CancellationToken cancellationToken = default);
    Task<GetDemographicTrendResponse> GetDemographicTrendAsync(GetDemographicTrendInput input, CancellationToken cancellationToken = default);
    Task<GetDemographicDistributionResponse> GetDemographicDistributionAsync(GetDemographicDistributionInput input, CancellationToken cancellationToken = default);
    Task<GetDemographicPerformanceResponse> GetDemographicPerformanceAsync(GetDemographicPerformanceInput input, CancellationToken cancellationToken = default);
}
