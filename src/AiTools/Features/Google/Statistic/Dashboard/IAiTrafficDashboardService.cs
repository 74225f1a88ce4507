/*
 * Declares the dashboard reads for AI-referred traffic: overview, source trend, source share,
 * source performance, top pages and top countries. Each takes its own Input type and returns a
 * Response directly rather than a Result. Each matches by name a method of
 * IGoogleAnalyticsDataService, which also has an AI overview trend read with no counterpart here.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface IAiTrafficDashboardService
{
    Task<GetAiTrafficOverviewResponse> GetAiTrafficOverviewAsync(GetAiTrafficOverviewInput input, CancellationToken cancellationToken = default);
    Task<GetAiTrafficSourceTrendResponse> GetAiTrafficSourceTrendAsync(GetAiTrafficSourceTrendInput input, CancellationToken cancellationToken = default);
    Task<GetAiTrafficSourceShareResponse> GetAiTrafficSourceShareAsync(GetAiTrafficSourceShareInput input, CancellationToken cancellationToken = default);
    Task<GetAiTrafficSourcePerformanceResponse> GetAiTrafficSourcePerformanceAsync(GetAiTrafficSourcePerformanceInput input, CancellationToken cancellationToken = default);
    Task<GetAiTrafficTopPagesResponse> GetAiTrafficTopPagesAsync(GetAiTrafficTopPagesInput input, CancellationToken cancellationToken = default);
    Task<GetAiTrafficTopCountriesResponse> GetAiTrafficTopCountriesAsync(GetAiTrafficTopCountriesInput input, CancellationToken cancellationToken = default);
}
