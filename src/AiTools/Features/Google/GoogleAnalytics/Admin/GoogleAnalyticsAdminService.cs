/*
 * Reads Analytics Admin data (accounts, properties, data streams, key events and a property's
 * reporting time zone) for the current user's Google connections or for the configured service
 * accounts. With OAuth a call is made with the connection of the given email; an Unauthenticated
 * error refreshes the connection once and retries, as the data service does. The account list is
 * gathered from every connection or service account and carries the email it came through.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google.Connections;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Caching;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using EPiServer.Logging;
using Google.Analytics.Admin.V1Beta;
using Grpc.Core;
using Microsoft.Extensions.Caching.Memory;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Admin;

/// <summary>
/// The public list methods turn failures into an unsuccessful response or Result, while
/// GetMappedPropertyTimeZoneAsync lets errors from ExecuteAsync propagate to its caller.
/// </summary>
internal class GoogleAnalyticsAdminService(
    DorvatixOptions options,
    AiAssistantHttpClientFactory httpClientFactory,
    IGoogleAnalyticsAdminServiceFactory adminServiceFactory,
    IGoogleConnectionLoader connectionLoader,
    IGoogleConnectionService connectionService,
    IGoogleServiceAccountLoader serviceAccountLoader,
    ILocalizationService localizationService,
    IAiAssistantMemoryCache memoryCache)
    : GoogleServiceBase(options, httpClientFactory), IGoogleAnalyticsAdminService
{
    /// <summary>
    /// Lifetime of the time zone and key event cache entries; the account, property and data stream
    /// lists are not cached.
    /// </summary>
    private static readonly TimeSpan CacheDuration = TimeSpan.FromHours(1);

    /// <summary>
    /// Checks the cache before calling Google, so within CacheDuration a changed property time zone
    /// is not seen.
    /// </summary>
    public async Task<string> GetMappedPropertyTimeZoneAsync(string userId, string email, string propertyId, CancellationToken cancellationToken = default)
    {
        // Keyed by property id alone, so a time zone read through one user's connection serves
        // every user.
        var cacheKey = $"GoogleAnalytics:PropertyTimeZone:{propertyId}";
        if (memoryCache.Get(cacheKey) is string cached)
        {
            return cached;
        }

        // Any error, including a missing connection or an Unauthenticated reply that a refresh
        // cannot fix, propagates from here.
        var property = await ExecuteAsync(userId, email,
            (client, ct) => client.GetPropertyAsync(new GetPropertyRequest { Name = ToPropertyName(propertyId) }, ct), cancellationToken);
        // A blank time zone is returned but not cached, so the next call asks Google again.
        if (!string.IsNullOrWhiteSpace(property.TimeZone))
        {
            memoryCache.SetWithSize(cacheKey, property.TimeZone, 1, CacheDuration);
        }

        return property.TimeZone;
    }

    public async Task<ListGoogleAnalyticsAccountsResponse> ListAccountsAsync(CancellationToken cancellationToken)
    {
        var userId = PrincipalHelpers.GetUserId();
        // When GoogleUserIdHelper.IsRequired holds for the mode and user id, the call answers with
        // the localized CannotGetUserId message instead of a list.
        if (GoogleUserIdHelper.IsRequired(options.GoogleServices.UseOAuth, userId))
        {
            return new ListGoogleAnalyticsAccountsResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.User.CannotGetUserId) };
        }

        // With OAuth the emails of the user's own connections, otherwise every configured service
        // account email; with none, the response is a success with an empty list.
        var emails = options.GoogleServices.UseOAuth
            ? (await connectionLoader.GetManyByIdAsync(userId, cancellationToken)).Select(x => x.Email).ToList()
            : serviceAccountLoader.GetClientEmails().ToList();
        var accounts = new List<GoogleAnalyticsAccountModel>();
        // Emails are queried one after another, each through ExecuteAsync with its own client.
        foreach (var email in emails)
        {
            // One failing connection does not drop the accounts already gathered from the others.
            try
            {
                accounts.AddRange(await ExecuteAsync(userId, email, async (client, ct) =>
                {
                    var items = new List<GoogleAnalyticsAccountModel>();
                    await foreach (var account in client.ListAccountsAsync(new ListAccountsRequest()).WithCancellation(ct))
                    {
                        // Each account keeps the email it was read through, so later property and
                        // data stream requests can name the same connection or service account.
                        items.Add(new GoogleAnalyticsAccountModel { Email = email, Account = account.Name, DisplayName = account.DisplayName });
                    }

                    return items;
                }, cancellationToken));
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // Errors for one email, including a missing connection or service account, are
                // only logged.
                Logger.Log(Level.Error, exception.Message, exception);
            }
        }

        // Reports success even when every email failed, with just the accounts that were gathered.
        return new ListGoogleAnalyticsAccountsResponse { IsSuccess = true, Data = accounts };
    }

    public async Task<ListGoogleAnalyticsPropertiesResponse> ListPropertiesAsync(ListGoogleAnalyticsPropertiesRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Uses the signed-in user's id and the request's email to pick the connection.
            var properties = await ExecuteAsync(PrincipalHelpers.GetUserId(), request.Email, async (client, ct) =>
            {
                var items = new List<GoogleAnalyticsPropertyModel>();
                // An account id of 123 gives the filter parent:accounts/123.
                await foreach (var property in client.ListPropertiesAsync(new ListPropertiesRequest { Filter = $"parent:accounts/{request.GoogleAnalyticAccountId}" }).WithCancellation(ct))
                {
                    items.Add(new GoogleAnalyticsPropertyModel
                    {
                        Property = property.Name,
                        DisplayName = property.DisplayName,
                        TimeZone = property.TimeZone,
                        CurrencyCode = property.CurrencyCode,
                        PropertyType = property.PropertyType
                    });
                }

                return items;
            }, cancellationToken);

            return new ListGoogleAnalyticsPropertiesResponse { IsSuccess = true, Data = properties };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Any failure other than cancellation is logged and returned as a localized message;
            // items read before the failure are dropped.
            Logger.Log(Level.Error, exception.Message, exception);
            return new ListGoogleAnalyticsPropertiesResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetGoogleAnalyticsProperties) };
        }
    }

    public async Task<ListGoogleAnalyticsPropertyDataStreamsResponse> ListPropertyDataStreamsAsync(ListGoogleAnalyticsPropertyDataStreamsRequest request, CancellationToken cancellationToken)
    {
        try
        {
            // Parent is the full property name built from request.PropertyId; PropertyId itself is
            // copied as given onto each stream model.
            var dataStreams = await ExecuteAsync(PrincipalHelpers.GetUserId(), request.Email, async (client, ct) =>
            {
                var items = new List<GoogleAnalyticsPropertyDataStreamModel>();
                await foreach (var dataStream in client.ListDataStreamsAsync(new ListDataStreamsRequest { Parent = ToPropertyName(request.PropertyId) }).WithCancellation(ct))
                {
                    items.Add(new GoogleAnalyticsPropertyDataStreamModel
                    {
                        DataStream = dataStream.Name,
                        DataStreamId = dataStream.Name[(dataStream.Name.LastIndexOf('/') + 1)..],
                        PropertyId = request.PropertyId,
                        DisplayName = dataStream.DisplayName,
                        DefaultUri = dataStream.WebStreamData?.DefaultUri ?? string.Empty,
                        Type = dataStream.Type
                    });
                }

                return items;
            }, cancellationToken);

            return new ListGoogleAnalyticsPropertyDataStreamsResponse { IsSuccess = true, Data = dataStreams };
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Log(Level.Error, exception.Message, exception);
            return new ListGoogleAnalyticsPropertyDataStreamsResponse { IsSuccess = false, Message = localizationService.Translate(() => LocalizationResources.SeoManager.GoogleAnalytics.FailToGetGoogleAnalyticsPropertyDataStreams) };
        }
    }

    public async Task<Result<GetGoogleAnalyticsKeyEventsApiResults>> GetKeyEventsAsync(GetGoogleAnalyticsKeyEventsApiRequest request, CancellationToken cancellationToken = default)
    {
        // Keyed by the dashboard generation too, so clearing the dashboard cache also refreshes
        // the key events.
        var cacheKey = $"GoogleAnalytics:KeyEvents:{request.SiteMappingId}:{request.DashboardCacheGeneration}:{request.PropertyId}";
        // A hit skips Google entirely and is returned as a success.
        if (memoryCache.Get(cacheKey) is GetGoogleAnalyticsKeyEventsApiResults cached)
        {
            return Result<GetGoogleAnalyticsKeyEventsApiResults>.Success(cached);
        }

        try
        {
            // Takes the user id from the request rather than the current principal, unlike the
            // list methods.
            var eventNames = await ExecuteAsync(request.UserId, request.Email, async (client, ct) =>
            {
                var names = new List<string>();
                await foreach (var keyEvent in client.ListKeyEventsAsync(new ListKeyEventsRequest { Parent = ToPropertyName(request.PropertyId) }).WithCancellation(ct))
                {
                    // Only the event name is kept from each key event.
                    names.Add(keyEvent.EventName);
                }

                return names;
            }, cancellationToken);

            var results = new GetGoogleAnalyticsKeyEventsApiResults { EventNames = eventNames };
            // Only a successful read is cached; a failure is returned as a Result failure with the
            // exception message and is retried on the next call.
            memoryCache.SetWithSize(cacheKey, results, AiAssistantCacheEntrySizes.GoogleAnalyticsKeyEventsKilobytes, CacheDuration);
            return Result<GetGoogleAnalyticsKeyEventsApiResults>.Success(results);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Log(Level.Error, exception.Message, exception);
            return Result<GetGoogleAnalyticsKeyEventsApiResults>.Failure(exception.Message);
        }
    }

    /// <summary>
    /// Runs the operation with a client for the user's connection of this email (OAuth) or for the
    /// configured service account of this email. A missing connection or account throws.
    /// </summary>
    private async Task<T> ExecuteAsync<T>(string userId, string email, Func<AnalyticsAdminServiceClient, CancellationToken, Task<T>> operation, CancellationToken cancellationToken)
    {
        // Service account mode ignores userId and matches the email case-insensitively against the
        // configured client emails.
        if (!options.GoogleServices.UseOAuth)
        {
            var clientEmail = serviceAccountLoader.GetClientEmails().FirstOrDefault(x => x.Equals(email, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException(localizationService.Translate(() => LocalizationResources.SeoManager.GoogleServiceAccountNotFound));
            return await operation(await adminServiceFactory.CreateFromServiceAccountAsync(clientEmail, cancellationToken), cancellationToken);
        }

        // The connection comes from the loader's shared cache, and its AccessToken is read right
        // before each client is built.
        var connection = await connectionLoader.GetAsync(userId, email, cancellationToken)
            ?? throw new InvalidOperationException(localizationService.Translate(() => LocalizationResources.SeoManager.GoogleConnectionNotFound));
        try
        {
            // A new client is created for every operation, carrying the connection's current
            // access token.
            return await operation(await adminServiceFactory.CreateFromAccessTokenAsync(connection.AccessToken, cancellationToken), cancellationToken);
        }
        catch (RpcException exception) when (exception.StatusCode == StatusCode.Unauthenticated)
        {
            // A non-blank result from the refresh is taken as failure and rethrows the original
            // Unauthenticated error.
            if (!string.IsNullOrWhiteSpace(await connectionService.RefreshConnectionAsync(connection, cancellationToken)))
            {
                throw;
            }

            // Rebuilds the client from the same connection object, relying on the refresh to have
            // written the new token into it; a second Unauthenticated here propagates with no
            // further refresh.
            return await operation(await adminServiceFactory.CreateFromAccessTokenAsync(connection.AccessToken, cancellationToken), cancellationToken);
        }
    }

    /// <summary>
    /// Accepts a bare id or a full name: 123 becomes properties/123, and properties/123 stays as it
    /// is.
    /// </summary>
    private static string ToPropertyName(string propertyId) => propertyId.StartsWith("properties/", StringComparison.Ordinal) ? propertyId : $"properties/{propertyId}";
}
