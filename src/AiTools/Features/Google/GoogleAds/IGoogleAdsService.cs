/*
 * Declares Google Ads operations: list customers, list a customer hierarchy, generate keyword
 * historical metrics and read daily metrics. Every member requires a cancellation token, and the
 * hierarchy call takes includeManager as a separate bool beside its input.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds;

public interface IGoogleAdsService
{
    Task<ListGoogleAdsCustomersResponse> ListCustomersAsync(CancellationToken cancellationToken);
    Task<ListGoogleAdsCustomerHierarchyResponse> ListCustomerHierarchyAsync(ListGoogleAdsCustomerHierarchyInput input, bool includeManager = false, CancellationToken cancellationToken = default);
    Task<GoogleAdsKeywordHistoricalMetricsResponse> GenerateKeywordHistoricalMetricsAsync(
        GenerateKeywordHistoricalMetricsInput input,
        CancellationToken cancellationToken);
    Task<GoogleAdsDailyMetricsResponse> GetDailyMetricsAsync(
        GetGoogleAdsDailyMetricsInput input,
        CancellationToken cancellationToken);
}
