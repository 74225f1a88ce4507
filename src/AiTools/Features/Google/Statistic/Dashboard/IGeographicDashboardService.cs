/*
 * Declares the geographic dashboard reads: coverage and distribution across locations, then
 * performance, detail overview, acquisition mix and device performance for locations. Each takes
 * its own Input and returns its Response directly, with no Result wrapper. Each matches by name
 * one of the six geographic methods of IGoogleAnalyticsDataService, which has no geographic read
 * beyond these.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface IGeographicDashboardService
{
    Task<GetGeographicCoverageResponse> GetGeographicCoverageAsync(GetGeographicCoverageInput input, CancellationToken cancellationToken = default);
    Task<GetGeographicDistributionResponse> GetGeographicDistributionAsync(GetGeographicDistributionInput input, CancellationToken cancellationToken = default);
    Task<GetGeographicLocationPerformanceResponse> GetGeographicLocationPerformanceAsync(GetGeographicLocationPerformanceInput input, CancellationToken cancellationToken = default);
    Task<GetGeographicLocationDetailOverviewResponse> GetGeographicLocationDetailOverviewAsync(GetGeographicLocationDetailOverviewInput input, CancellationToken cancellationToken = default);
    Task<GetGeographicLocationAcquisitionMixResponse> GetGeographicLocationAcquisitionMixAsync(GetGeographicLocationAcquisitionMixInput input, CancellationToken cancellationToken = default);
    Task<GetGeographicLocationDevicePerformanceResponse> GetGeographicLocationDevicePerformanceAsync(GetGeographicLocationDevicePerformanceInput input, CancellationToken cancellationToken = default);
}
