/*
 * Builds Search Console API clients from one of two credential sources: a raw OAuth access token,
 * or a service-account credential that the injected loader looks up by client email. Every call
 * creates a new client, and nothing is cached.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.SearchConsole.v1;
using Google.Apis.Services;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole;

internal class GoogleSearchConsoleServiceFactory : IGoogleSearchConsoleServiceFactory
{
    private readonly IGoogleServiceAccountLoader _googleServiceAccountLoader;

    public GoogleSearchConsoleServiceFactory(IGoogleServiceAccountLoader serviceAccountLoader)
    {
        _googleServiceAccountLoader = serviceAccountLoader;
    }

    public SearchConsoleService CreateFromAccessToken(string accessToken)
    {
        // A credential built from a bare access token cannot refresh itself, so an expired token
        // shows up as a 401 from the API, which callers handle.
        var googleCredential = GoogleCredential.FromAccessToken(accessToken);
        var service = new SearchConsoleService(new BaseClientService.Initializer
        {
            HttpClientInitializer = googleCredential
        });

        return service;
    }

    public SearchConsoleService CreateFromServiceAccount(string clientEmail)
    {
        var googleCredential = _googleServiceAccountLoader.GetCredential(clientEmail);
        var service = new SearchConsoleService(new BaseClientService.Initializer
        {
            HttpClientInitializer = googleCredential
        });

        return service;
    }
}
