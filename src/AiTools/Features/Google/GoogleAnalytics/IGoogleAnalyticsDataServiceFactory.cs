/*
 * Builds a BetaAnalyticsDataClient either from an access token or from a service account client
 * email. Both calls are asynchronous with optional cancellation.
 */
using Google.Analytics.Data.V1Beta;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

public interface IGoogleAnalyticsDataServiceFactory
{
    Task<BetaAnalyticsDataClient> CreateFromAccessTokenAsync(
        string accessToken,
        CancellationToken cancellationToken = default);

    Task<BetaAnalyticsDataClient> CreateFromServiceAccountAsync(
        string clientEmail,
        CancellationToken cancellationToken = default);
}
