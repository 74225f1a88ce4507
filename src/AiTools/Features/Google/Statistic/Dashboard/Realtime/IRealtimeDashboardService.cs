/*
 * Declares six async realtime queries: summary statistics, traffic, top pages, locations, top
 * events and a breakdown. Each accepts an optional cancellation token, and none declares a
 * dependency on another.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard.Realtime;

public interface IRealtimeDashboardService
{
    /// <summary>
    /// This method and GetRealtimeTrafficAsync take the general GetGoogleAnalyticsDashboardInput
    /// rather than a realtime-specific input, so both receive the same input fields.
    /// </summary>
    Task<GetRealtimeStatisticsResponse> GetRealtimeStatisticsAsync(
        GetGoogleAnalyticsDashboardInput input,
        CancellationToken cancellationToken = default);

    Task<GetRealtimeTrafficResponse> GetRealtimeTrafficAsync(
        GetGoogleAnalyticsDashboardInput input,
        CancellationToken cancellationToken = default);

    Task<GetRealtimeTopPagesResponse> GetRealtimeTopPagesAsync(
        GetRealtimeTopPagesInput input,
        CancellationToken cancellationToken = default);

    Task<GetRealtimeLocationsResponse> GetRealtimeLocationsAsync(
        GetRealtimeLocationsInput input,
        CancellationToken cancellationToken = default);

    Task<GetRealtimeTopEventsResponse> GetRealtimeTopEventsAsync(
        GetRealtimeTopEventsInput input,
        CancellationToken cancellationToken = default);

    Task<GetRealtimeBreakdownResponse> GetRealtimeBreakdownAsync(
        GetRealtimeBreakdownInput input,
        CancellationToken cancellationToken = default);
}
