/*
 * Hands out OAuth access tokens for Google Ads calls, using one scoped service-account credential
 * per client email that is built on first use and reused afterwards.
 */
using System.Collections.Concurrent;

using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAds.Rest;

internal sealed class GoogleAdsAccessTokenProvider(IGoogleServiceAccountLoader accounts) : IGoogleAdsAccessTokenProvider
{
    private const string Scope = "https://www.googleapis.com/auth/adwords";
    /// <summary>
    /// Keys are compared case-insensitively, so emails that differ only in case share one
    /// credential.
    /// </summary>
    private readonly ConcurrentDictionary<string, GoogleCredential> _credentials = new(StringComparer.OrdinalIgnoreCase);

    public async ValueTask<string> GetAccessTokenAsync(string clientEmail, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // An unconfigured account throws inside the factory, so nothing is cached and a later call
        // repeats the lookup.
        var credential = this._credentials.GetOrAdd(
            clientEmail,
            email => (accounts.GetCredential(email)
                ?? throw new InvalidOperationException("Google service account is not configured."))
                .CreateScoped(Scope));
        try
        {
            return await ((ITokenAccess)credential).GetAccessTokenForRequestAsync(cancellationToken: cancellationToken);
        }
        catch (TokenResponseException)
        {
            // A failure at the token endpoint becomes a non-retryable authentication error with no
            // status and no request id.
            throw new GoogleAdsApiException(GoogleAdsErrorKind.Authentication, null, null, [], false);
        }
    }
}
