/*
 * Declares event dashboard reads for overview, key event contribution, performance and breakdown,
 * each with its own Input and a Response returned directly. IGoogleAnalyticsDataService has these
 * four plus an event overview trend.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface IEventDashboardService
{
    Task<GetEventOverviewResponse> GetEventOverviewAsync(GetEventOverviewInput input, CancellationToken cancellationToken = default);
    Task<GetKeyEventContributionResponse> GetKeyEventContributionAsync(GetKeyEventContributionInput input, CancellationToken cancellationToken = default);
    Task<GetEventPerformanceResponse> GetEventPerformanceAsync(GetEventPerformanceInput input, CancellationToken cancellationToken = default);
    Task<GetEventBreakdownResponse> GetEventBreakdownAsync(GetEventBreakdownInput input, CancellationToken cancellationToken = default);
}
