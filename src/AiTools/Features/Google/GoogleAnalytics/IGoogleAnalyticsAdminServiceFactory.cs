/*
 * Builds an AnalyticsAdminServiceClient either from an access token or from a service account
 * client email. Both calls are asynchronous with optional cancellation.
 */
using Google.Analytics.Admin.V1Beta;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

public interface IGoogleAnalyticsAdminServiceFactory
{
    Task<AnalyticsAdminServiceClient> CreateFromAccessTokenAsync(
        string accessToken,
        CancellationToken cancellationToken = default);

    Task<AnalyticsAdminServiceClient> CreateFromServiceAccountAsync(
        string clientEmail,
        CancellationToken cancellationToken = default);
}
