/*
 * Lists every Search Console site the current user can reach, using the mode set by the UseOAuth
 * option. With OAuth it loads all of the user's stored Google connections and queries each one
 * with its access token; otherwise it queries once per configured service-account client email.
 * Both paths end in GetPropertiesAsync, which calls Sites.List, and each URL found is paired with
 * the email it came through. A failure for one connection or account is logged and skipped, so the
 * result holds whatever the others returned.
 */
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Google.Apis.SearchConsole.v1;
using System.Net;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole.Sites;

internal class GoogleSiteService : GoogleServiceBase, IGoogleSiteService
{
    private readonly DorvatixOptions _options;
    private readonly IGoogleConnectionLoader _googleConnectionLoader;
    private readonly IGoogleConnectionService _googleConnectionService;
    private readonly IGoogleServiceAccountLoader _serviceAccountLoader;
    private readonly IGoogleSearchConsoleServiceFactory _googleSearchConsoleServiceFactory;
    private readonly ILocalizationService _localizationService;

    public GoogleSiteService(
        DorvatixOptions options,
        AiAssistantHttpClientFactory httpClientFactory,
        IGoogleConnectionLoader googleConnectionLoader,
        IGoogleConnectionService googleConnectionService,
        IGoogleServiceAccountLoader googleServiceAccountLoader,
        IGoogleSearchConsoleServiceFactory googleSearchConsoleServiceFactory,
        ILocalizationService localizationService
    ) : base(options, httpClientFactory)
    {
        _googleConnectionLoader = googleConnectionLoader;
        _googleConnectionService = googleConnectionService;
        _serviceAccountLoader = googleServiceAccountLoader;
        _googleSearchConsoleServiceFactory = googleSearchConsoleServiceFactory;
        _localizationService = localizationService;

        _options = options;
    }

    public async Task<ListGoogleSitesResponse> ListSitesAsync(CancellationToken cancellationToken)
    {
        var userId = PrincipalHelpers.GetUserId();
        // If GoogleUserIdHelper.IsRequired returns true for this OAuth setting and user id, the
        // call stops here with a localized failure message and no site list.
        if (GoogleUserIdHelper.IsRequired(_options.GoogleServices.UseOAuth, userId))
        {
            var message = _localizationService.Translate(() =>
                LocalizationResources.User.CannotGetUserId);

            return new ListGoogleSitesResponse
            {
                IsSuccess = false,
                Message = message
            };
        }

        var useOAuth = _options.GoogleServices.UseOAuth;
        var sites = new List<GoogleSiteModel>();
        if (useOAuth)
        {
            // A user may have several connections. A site reachable through more than one of them
            // is listed once for each, with that connection's Email.
            var connections = await _googleConnectionLoader.GetManyByIdAsync(userId, cancellationToken);
            foreach (var connection in connections)
            {
                // Catching here keeps one failing connection, including one whose 401 is rethrown
                // after a refresh, from dropping the sites already gathered from the others.
                try
                {
                    IEnumerable<string> properties =
                        await GetPropertiesUsingOAuthAsync(connection, cancellationToken);
                    foreach (var property in properties)
                    {
                        sites.Add(new GoogleSiteModel
                        {
                            Email = connection.Email,
                            Url = property
                        });
                    }
                }
                catch (Exception exception)
                {
                    Logger.Log(Level.Error, exception.Message, exception);
                }
            }
        }
        else
        {
            // In this mode the user's connections are never consulted, so every user gets sites
            // from the same set of configured client emails.
            IEnumerable<string> emails = _serviceAccountLoader.GetClientEmails();
            foreach (var clientEmail in emails)
            {
                try
                {
                    IEnumerable<string> properties =
                        await GetPropertiesUsingServiceAccountAsync(clientEmail, cancellationToken);
                    foreach (var property in properties)
                    {
                        sites.Add(new GoogleSiteModel
                        {
                            Email = clientEmail,
                            Url = property
                        });
                    }
                }
                catch (Exception exception)
                {
                    Logger.Log(Level.Error, exception.Message, exception);
                }
            }
        }

        return new ListGoogleSitesResponse
        {
            Data = sites
        };
    }

    /// <summary>
    /// Queries with the connection's current access token. On a 401 it asks the connection service
    /// to refresh the connection. A blank return from the refresh leads to another attempt with the
    /// same connection object; a non-blank return, or any other API error, is rethrown to
    /// ListSitesAsync.
    /// </summary>
    private async Task<IEnumerable<string>> GetPropertiesUsingOAuthAsync(
        GoogleConnection connection,
        CancellationToken cancellationToken)
    {
        try
        {
            var service = _googleSearchConsoleServiceFactory.CreateFromAccessToken(connection.AccessToken);
            return await GetPropertiesAsync(service, cancellationToken);
        }
        catch (global::Google.GoogleApiException exception)
        {
            // Only the message is logged here; if the exception is rethrown, ListSitesAsync logs
            // it again with the exception attached.
            Logger.Log(Level.Error, exception.Message);

            if (exception.HttpStatusCode == HttpStatusCode.Unauthorized)
            {
                var refreshToken = await _googleConnectionService.RefreshConnectionAsync(connection, cancellationToken);
                if (string.IsNullOrWhiteSpace(refreshToken))
                {
                    return await GetPropertiesUsingOAuthAsync(connection, cancellationToken);
                }
            }

            throw;
        }
    }

    /// <summary>
    /// Unlike the OAuth path, this path has no retry. It returns the task directly, so any error
    /// surfaces where ListSitesAsync awaits it, is logged, and the loop moves on to the next email.
    /// </summary>
    private Task<IEnumerable<string>> GetPropertiesUsingServiceAccountAsync(string clientEmail,
        CancellationToken cancellationToken)
    {
        var service = _googleSearchConsoleServiceFactory.CreateFromServiceAccount(clientEmail);
        return GetPropertiesAsync(service, cancellationToken);
    }

    private async Task<IEnumerable<string>> GetPropertiesAsync(
        SearchConsoleService service,
        CancellationToken cancellationToken)
    {
        var request = service.Sites.List();
        var response = await request.ExecuteAsync(cancellationToken);
        // The null-conditional makes this comparison false when SiteEntry is null, so a missing
        // list and an empty list both yield no sites.
        if (response.SiteEntry?.Count > 0)
        {
            // Select is deferred, but the response is already in memory, so enumerating it in the
            // caller makes no further API calls.
            return response.SiteEntry.Select(x => x.SiteUrl);
        }

        return Array.Empty<string>();
    }
}
