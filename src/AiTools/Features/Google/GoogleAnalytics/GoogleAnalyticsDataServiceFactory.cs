/*
 * Builds Google Analytics Data API clients from either a raw access token or a service-account
 * credential that the injected loader finds by client email. Both paths hand the credential to the
 * same client builder and return its pending build task, so the caller awaits and owns the
 * resulting client.
 */
using Google.Analytics.Data.V1Beta;
using Google.Apis.Auth.OAuth2;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal class GoogleAnalyticsDataServiceFactory : IGoogleAnalyticsDataServiceFactory
{
    private readonly IGoogleServiceAccountLoader _serviceAccountLoader;

    public GoogleAnalyticsDataServiceFactory(IGoogleServiceAccountLoader serviceAccountLoader)
    {
        _serviceAccountLoader = serviceAccountLoader;
    }

    public Task<BetaAnalyticsDataClient> CreateFromAccessTokenAsync(string accessToken, CancellationToken cancellationToken = default)
    {
        var credential = GoogleCredential.FromAccessToken(accessToken);

        return new BetaAnalyticsDataClientBuilder { Credential = credential }
            .BuildAsync(cancellationToken);
    }

    public Task<BetaAnalyticsDataClient> CreateFromServiceAccountAsync(string clientEmail, CancellationToken cancellationToken = default)
    {
        var credential = _serviceAccountLoader.GetCredential(clientEmail);

        return new BetaAnalyticsDataClientBuilder { Credential = credential }
            .BuildAsync(cancellationToken);
    }
}
