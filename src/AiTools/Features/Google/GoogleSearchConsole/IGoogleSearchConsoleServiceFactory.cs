/*
 * Builds Search Console API clients in two ways: from an OAuth access token string, or from a
 * service-account client email.
 */
namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole;

public interface IGoogleSearchConsoleServiceFactory
{
    global::Google.Apis.SearchConsole.v1.SearchConsoleService CreateFromAccessToken(string accessToken);
    global::Google.Apis.SearchConsole.v1.SearchConsoleService CreateFromServiceAccount(string clientEmail);
}
