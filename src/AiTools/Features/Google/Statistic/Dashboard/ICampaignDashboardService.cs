/*
 * Declares campaign dashboard reads for overview, sessions trend and two performance reads, each
 * returning its Response directly. The UTM read shares GetCampaignPerformanceInput and
 * GetCampaignPerformanceResponse with the plain one, so a change to either type alters both.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Statistic.Dashboard;

public interface ICampaignDashboardService
{
    Task<GetCampaignOverviewResponse> GetCampaignOverviewAsync(GetCampaignOverviewInput input, CancellationToken cancellationToken = default);
    Task<GetCampaignSessionsTrendResponse> GetCampaignSessionsTrendAsync(GetCampaignSessionsTrendInput input, CancellationToken cancellationToken = default);
    Task<GetCampaignPerformanceResponse> GetCampaignPerformanceAsync(GetCampaignPerformanceInput input, CancellationToken cancellationToken = default);
    Task<GetCampaignPerformanceResponse> GetUtmCampaignPerformanceAsync(GetCampaignPerformanceInput input, CancellationToken cancellationToken = default);
}
