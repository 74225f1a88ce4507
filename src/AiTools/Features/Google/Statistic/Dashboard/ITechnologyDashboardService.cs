/*
 * Declares six async technology queries covering devices, browsers, screen resolutions and
 * operating systems. Each takes its own input type and an optional cancellation token, and no call
 * depends on another being made first.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ITechnologyDashboardService
{
    Task<GetTechnologyDeviceOverviewResponse> GetTechnologyDeviceOverviewAsync(
        GetTechnologyDeviceOverviewInput input,
        CancellationToken cancellationToken = default);

    Task<GetTechnologyBrowserOverviewResponse> GetTechnologyBrowserOverviewAsync(
        GetTechnologyBrowserOverviewInput input,
        CancellationToken cancellationToken = default);

    Task<GetTopScreenResolutionResponse> GetTopScreenResolutionAsync(
        GetTopScreenResolutionInput input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This method and the next two share GetTechnologyPerformanceResponse, so any change to that
    /// type changes browser, operating system and screen resolution results together.
    /// </summary>
    Task<GetTechnologyPerformanceResponse> GetTopBrowsersAsync(
        GetTopBrowsersInput input,
        CancellationToken cancellationToken = default);

    Task<GetTechnologyPerformanceResponse> GetOperatingSystemsAsync(
        GetOperatingSystemsInput input,
        CancellationToken cancellationToken = default);

    Task<GetTechnologyPerformanceResponse> GetScreenResolutionsAsync(
        GetScreenResolutionsInput input,
        CancellationToken cancellationToken = default);
}
