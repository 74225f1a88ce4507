/*
 * Manages the Google accounts connected through OAuth. The OAuth client secret is held by the
 * integration API, so the code exchange, the token refresh and the revocation go through it
 * (api/integrations/GoogleConfiguration/OAuth2/...). Connections are stored through the repository
 * and the loader cache is dropped after every change. A connection test asks Search Console for
 * its sites and Analytics Admin for its accounts with the connection's (or the service account's)
 * credentials; a service account is also tested against Google Ads, which has no OAuth path.
 */
using System.Net;
using System.Net.Http.Json;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleSearchConsole;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Json;
using EPiServer.Logging;
using Google.Analytics.Admin.V1Beta;
using Grpc.Core;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;

/// <summary>
/// The options.GoogleServices.UseOAuth flag decides what a connection is for listing and testing:
/// stored per-user OAuth tokens, or configured service accounts. Exchange, disconnect and refresh
/// always work on stored OAuth connections, whatever the flag says.
/// </summary>
internal class GoogleConnectionService(
    DorvatixOptions options,
    AiAssistantHttpClientFactory httpClientFactory,
    IGoogleConnectionRepository repository,
    IGoogleConnectionLoader loader,
    IGoogleServiceAccountLoader serviceAccountLoader,
    IGoogleSearchConsoleServiceFactory searchConsoleServiceFactory,
    IGoogleAnalyticsAdminServiceFactory adminServiceFactory,
    IGoogleAdsRestClient googleAdsRestClient,
    ILocalizationService localizationService)
    : GoogleServiceBase(options, httpClientFactory), IGoogleConnectionService
{
    /// <summary>
    /// All three endpoints are posted through PostAsync, which adds the configured api key header.
    /// Each response is read as a TokenResponse, except revocation, which expects no body.
    /// </summary>
    private const string TokenPath = IntegrationApiPrefix + "/GoogleConfiguration/OAuth2/token";
    private const string RefreshPath = IntegrationApiPrefix + "/GoogleConfiguration/OAuth2/refresh";
    private const string RevokePath = IntegrationApiPrefix + "/GoogleConfiguration/OAuth2/revoke";

    /// <summary>
    /// ExpiresIn is a lifetime in seconds that is added to the current UTC time. PostAsync also
    /// returns an all-empty instance as a plain success marker when no body is expected.
    /// </summary>
    private sealed record TokenResponse(string? AccessToken, string? RefreshToken, int ExpiresIn, string? Email);

    public async Task<ListConnectionsResponse> ListAsync(CancellationToken cancellationToken = default)
    {
        // Service-account entries are not stored, so they carry only an email and a null Id.
        if (!options.GoogleServices.UseOAuth)
        {
            // Without OAuth the configured service accounts are the connections.
            return new ListConnectionsResponse
            {
                IsSuccess = true,
                Data = serviceAccountLoader.GetClientEmails().Select(email => new GoogleConnectionModel { Email = email }).ToList()
            };
        }

        // OAuth connections belong to a user, so a missing user id stops the call before any cache
        // or repository read.
        var userId = PrincipalHelpers.GetUserId();
        if (string.IsNullOrWhiteSpace(userId))
        {
            return new ListConnectionsResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.User.CannotGetUserId) };
        }

        // Failures while loading, such as a stored list that cannot be read, are logged and
        // returned as one localized message rather than thrown.
        try
        {
            var connections = await loader.GetManyByIdAsync(userId, cancellationToken);
            return new ListConnectionsResponse { IsSuccess = true, Data = connections.Select(ToModel).ToList() };
        }
        catch (Exception exception)
        {
            Logger.Log(Level.Error, exception.Message, exception);
            return new ListConnectionsResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.SeoManager.FailToGetGoogleConnections) };
        }
    }

    public async Task<ExchangeCodeResponse> ExchangeAsync(ExchangeCodeInput input, CancellationToken cancellationToken = default)
    {
        var userId = PrincipalHelpers.GetUserId();
        if (string.IsNullOrWhiteSpace(userId))
        {
            return new ExchangeCodeResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.User.CannotGetUserId) };
        }

        // PostAsync returns null on a non-success status, a transport error, a timeout or
        // unreadable JSON. All of these lead to the same exchange failure. The email is required
        // because it is the key used to find an earlier connection.
        var token = await PostAsync(TokenPath, new { input.Code, input.RedirectUri }, cancellationToken);
        if (string.IsNullOrWhiteSpace(token?.AccessToken) || string.IsNullOrWhiteSpace(token.Email))
        {
            return new ExchangeCodeResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.SeoManager.FailToExchangeCode) };
        }

        // Connecting the same Google account again replaces its tokens under the same id.
        var existing = await loader.GetAsync(userId, token.Email, cancellationToken);
        // With ExpiresIn of 3600, ExpiresAt is set one hour from now. If Google sends no refresh
        // token on a reconnect, the old one is kept. If there is no earlier connection, an empty
        // refresh token is stored, and RefreshConnectionAsync will then fail without calling the
        // API.
        var connection = new GoogleConnection
        {
            Id = existing?.Id ?? Guid.NewGuid(),
            UserId = userId,
            Email = token.Email,
            AccessToken = token.AccessToken,
            RefreshToken = string.IsNullOrWhiteSpace(token.RefreshToken) ? existing?.RefreshToken ?? string.Empty : token.RefreshToken,
            ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(token.ExpiresIn)
        };

        // The cache is dropped even when the upsert fails, so the next read reloads whatever the
        // setting actually holds.
        var error = await repository.UpsertAsync(connection, cancellationToken);
        loader.RemoveCache();
        if (!string.IsNullOrWhiteSpace(error))
        {
            return new ExchangeCodeResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.SeoManager.FailToUpdateGoogleConnection) };
        }

        return new ExchangeCodeResponse { IsSuccess = true, Data = ToModel(connection) };
    }

    /// <summary>
    /// The target is resolved first. Then Search Console, Analytics Admin and, for service accounts
    /// only, Google Ads are checked in that order, and the first failure is returned. Exceptions
    /// other than the filtered permission and authorization cases propagate to the caller.
    /// </summary>
    public async Task<TestConnectionResponse> TestConnectionAsync(TestConnectionInput input, CancellationToken cancellationToken = default)
    {
        var useOAuth = options.GoogleServices.UseOAuth;
        GoogleConnection? connection = null;
        string? clientEmail = null;
        if (useOAuth)
        {
            if (input.ConnectionId is null)
            {
                return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.ConnectionIdIsRequired);
            }

            // The lookup covers only the current user's list, so the id of another user's
            // connection is reported as not found.
            var connections = await loader.GetManyByIdAsync(PrincipalHelpers.GetUserId(), cancellationToken);
            connection = connections.FirstOrDefault(x => x.Id == input.ConnectionId);
            if (connection is null)
            {
                return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.GoogleConnectionNotFound);
            }
        }
        else
        {
            if (string.IsNullOrWhiteSpace(input.Email))
            {
                return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.EmailIsRequired);
            }

            // The email is matched case-insensitively, and the configured spelling is what gets
            // passed on to the client factories.
            clientEmail = serviceAccountLoader.GetClientEmails().FirstOrDefault(x => x.Equals(input.Email, StringComparison.OrdinalIgnoreCase));
            if (clientEmail is null)
            {
                return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.GoogleServiceAccountNotFound);
            }
        }

        try
        {
            // The stored access token is used as it is; no refresh is attempted during a test.
            var searchConsole = connection is not null
                ? searchConsoleServiceFactory.CreateFromAccessToken(connection.AccessToken)
                : searchConsoleServiceFactory.CreateFromServiceAccount(clientEmail!);
            var sites = await searchConsole.Sites.List().ExecuteAsync(cancellationToken);
            // A null entry list and an empty one both count as having no accessible site.
            if (sites.SiteEntry is null || sites.SiteEntry.Count == 0)
            {
                return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.NoGscSiteFound);
            }
        }
        catch (global::Google.GoogleApiException exception) when (exception.HttpStatusCode == HttpStatusCode.Forbidden)
        {
            return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.InsufficientPermissionGsc);
        }

        try
        {
            var admin = connection is not null
                ? await adminServiceFactory.CreateFromAccessTokenAsync(connection.AccessToken, cancellationToken)
                : await adminServiceFactory.CreateFromServiceAccountAsync(clientEmail!, cancellationToken);
            // Only whether an account exists matters, so the loop stops at the first account it
            // receives.
            var hasAccount = false;
            await foreach (var _ in admin.ListAccountsAsync(new ListAccountsRequest()).WithCancellation(cancellationToken))
            {
                hasAccount = true;
                break;
            }

            if (!hasAccount)
            {
                return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.NoGaAccountFound);
            }
        }
        catch (RpcException exception) when (exception.StatusCode == StatusCode.PermissionDenied)
        {
            return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.InsufficientPermissionGaAdmin);
        }

        // OAuth connections have no Google Ads path, so they succeed here. The message joins the
        // two translated success texts with a space.
        if (connection is not null)
        {
            return new TestConnectionResponse
            {
                IsSuccess = true,
                Data = $"{localizationService.Translate(() => LocalizationResources.SeoManager.TestConnection.SuccessfullyConnectedToGsc)} {localizationService.Translate(() => LocalizationResources.SeoManager.TestConnection.SuccessfullyConnectedToGaAdmin)}"
            };
        }

        try
        {
            // clientEmail is non-null here, because a null connection means the service-account
            // branch above set it.
            var customers = await googleAdsRestClient.ListAccessibleCustomersAsync(new GoogleAdsRequestContext(clientEmail!), cancellationToken);
            if (customers.Count == 0)
            {
                return Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.NoGoogleAdsCustomerFound);
            }
        }
        catch (GoogleAdsApiException exception) when (exception.Kind is GoogleAdsErrorKind.Authorization or GoogleAdsErrorKind.Authentication)
        {
            // A developer-token problem is recognised by an ordinal, case-sensitive search for
            // DEVELOPER_TOKEN in any error code. Every other authorization or authentication error
            // is reported as missing Ads permission.
            return exception.Errors.Any(x => x.Code.Contains("DEVELOPER_TOKEN", StringComparison.Ordinal))
                ? Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.InvalidGoogleAdsDeveloperToken)
                : Failure<TestConnectionResponse>(() => LocalizationResources.SeoManager.TestConnection.InsufficientPermissionGoogleAds);
        }

        return new TestConnectionResponse
        {
            IsSuccess = true,
            Data = localizationService.Translate(() => LocalizationResources.SeoManager.TestConnection.SuccessfullyConnectedToGscGaAndGoogleAds)
        };
    }

    public async Task<DisconnectResponse> DisconnectAsync(Guid connectionId, CancellationToken cancellationToken = default)
    {
        // Scoped to the current user's cached list, so only the user's own connections can be
        // disconnected.
        var connections = await loader.GetManyByIdAsync(PrincipalHelpers.GetUserId(), cancellationToken);
        var connection = connections.FirstOrDefault(x => x.Id == connectionId);
        if (connection is null)
        {
            return Failure<DisconnectResponse>(() => LocalizationResources.SeoManager.GoogleConnectionNotFound);
        }

        // A token Google no longer knows cannot be revoked, so a failed revocation is only logged
        // and the connection is removed all the same.
        if (await PostAsync(RevokePath, new { Token = connection.RefreshToken }, cancellationToken, expectBody: false) is null)
        {
            // Only a warning is logged; removal goes ahead.
            Logger.Log(Level.Warning, localizationService.Translate(() => LocalizationResources.SeoManager.FailToRevokeToken));
        }

        // Deletes by id from the full stored list. If the id has meanwhile vanished, the
        // repository's not-found text comes back and is reported as FailToDisconnect.
        var error = await repository.DeleteAsync(connectionId, cancellationToken);
        loader.RemoveCache();
        if (!string.IsNullOrWhiteSpace(error))
        {
            return Failure<DisconnectResponse>(() => LocalizationResources.SeoManager.FailToDisconnect);
        }

        return new DisconnectResponse { IsSuccess = true, Data = ToModel(connection) };
    }

    /// <summary>
    /// Replaces the connection's access token in place and stores it. Returns an empty string on
    /// success and the failure message otherwise, so callers retry only on a blank result.
    /// </summary>
    public async Task<string> RefreshConnectionAsync(GoogleConnection connection, CancellationToken cancellationToken = default)
    {
        // A blank refresh token skips the HTTP call, and the null token that results is treated as
        // a refresh failure.
        var token = string.IsNullOrWhiteSpace(connection.RefreshToken)
            ? null
            : await PostAsync(RefreshPath, new { connection.RefreshToken }, cancellationToken);
        if (string.IsNullOrWhiteSpace(token?.AccessToken))
        {
            return localizationService.Translate(() => LocalizationResources.SeoManager.FailToRefreshToken);
        }

        // The caller's instance is changed before it is stored, so it holds the new token even if
        // the upsert then fails. RefreshToken is left as it was.
        connection.AccessToken = token.AccessToken;
        connection.ExpiresAt = DateTimeOffset.UtcNow.AddSeconds(token.ExpiresIn);
        var error = await repository.UpsertAsync(connection, cancellationToken);
        loader.RemoveCache();
        return string.IsNullOrWhiteSpace(error) ? string.Empty : localizationService.Translate(() => LocalizationResources.SeoManager.FailToUpdateGoogleConnection);
    }

    /// <summary>
    /// Callers only ever check for null, which means failure. With expectBody false, any success
    /// status returns an empty TokenResponse as the success marker. Only HTTP, timeout or
    /// cancellation, and JSON exceptions are logged and mapped to null; others propagate.
    /// </summary>
    private async Task<TokenResponse?> PostAsync(string path, object body, CancellationToken cancellationToken, bool expectBody = true)
    {
        try
        {
            var httpClient = GetHttpClient();
            // The integration API is called with the configured AiAssistant api key in the
            // x-api-key header.
            httpClient.DefaultRequestHeaders.Add("x-api-key", options.AiAssistantOptions.ApiKey);
            using var response = await httpClient.PostAsync(path, JsonContent.Create(body, options: JsonSettings.JsonSerializerOptions), cancellationToken);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var content = await response.Content.ReadAsStringAsync(cancellationToken);
            // A body that deserializes to null, or that has no access token, is rejected by the
            // callers in the same way as a failed request.
            return expectBody ? UnifiedJsonSerializer.Deserialize<TokenResponse>(content) : new TokenResponse(null, null, 0, null);
        }
        catch (Exception exception) when (exception is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            Logger.Log(Level.Error, exception.Message, exception);
            return null;
        }
    }

    /// <summary>
    /// The properties are bound at runtime through dynamic, so T must expose writable IsSuccess and
    /// Message properties, or a runtime binder exception is thrown.
    /// </summary>
    private T Failure<T>(System.Linq.Expressions.Expression<Func<string>> message) where T : new()
    {
        dynamic response = new T();
        response.IsSuccess = false;
        response.Message = localizationService.Translate(message);
        return response;
    }

    /// <summary>
    /// Only the id and email leave the service; the tokens are never copied into the model.
    /// </summary>
    private static GoogleConnectionModel ToModel(GoogleConnection connection) => new() { Id = connection.Id, Email = connection.Email };
}
