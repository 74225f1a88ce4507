/*
 * Builds Analytics Admin service clients in one of two ways: from a caller's access token, or from
 * a service account credential that the loader finds by client email. Both paths set only the
 * credential and build the client asynchronously.
 */
using Google.Analytics.Admin.V1Beta;
using Google.Apis.Auth.OAuth2;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;

internal class GoogleAnalyticsAdminServiceFactory : IGoogleAnalyticsAdminServiceFactory
{
    private IGoogleServiceAccountLoader serviceAccountLoader;

    public GoogleAnalyticsAdminServiceFactory(
        IGoogleServiceAccountLoader serviceAccountLoader) =>
        this.serviceAccountLoader = serviceAccountLoader;

    public Task<AnalyticsAdminServiceClient> CreateFromAccessTokenAsync(
        string accessToken,
        CancellationToken cancellationToken = default)
    {
        // The token is used as given. This credential has no means to refresh it.
        var credential = GoogleCredential.FromAccessToken(accessToken);
        AnalyticsAdminServiceClientBuilder builder = new()
        {
            Credential = credential
        };

        return builder.BuildAsync(cancellationToken);
    }

    public Task<AnalyticsAdminServiceClient> CreateFromServiceAccountAsync(
        string clientEmail,
        CancellationToken cancellationToken = default)
    {
        // The credential lookup is synchronous and left entirely to the loader. Only building the
        // client honours the cancellation token.
        GoogleCredential credential = serviceAccountLoader.GetCredential(clientEmail);
        AnalyticsAdminServiceClientBuilder builder = new()
        {
            Credential = credential
        };

        return builder.BuildAsync(cancellationToken);
    }
}
