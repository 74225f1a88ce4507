// Stand-in for Google sign-in (OAuth 2.0 and service accounts) as Google's servers see it: any
// credential is accepted, except a user access token that is "expired" (or starts with "expired"),
// which Google's servers answer as unauthenticated, so the add-on's refresh path can be reached.
// Service-account credentials are accepted without asking a token endpoint.
using Google.Apis.Auth.OAuth2;

namespace Google.StandIn;

public static class GoogleSignIn
{
    public const string ExpiredAccessTokenPrefix = "expired";

    /// <summary>True when Google's servers would accept a request made with this credential.</summary>
    public static async Task<bool> IsAcceptedAsync(object? credential, CancellationToken cancellationToken)
    {
        var underlying = credential is GoogleCredential google ? google.UnderlyingCredential : credential;
        switch (underlying)
        {
            case null:
                return false;
            case ServiceAccountCredential:
                return true;
            case ITokenAccess tokenAccess:
                var token = await tokenAccess.GetAccessTokenForRequestAsync(cancellationToken: cancellationToken);
                return !string.IsNullOrWhiteSpace(token)
                    && !token.StartsWith(ExpiredAccessTokenPrefix, StringComparison.OrdinalIgnoreCase);
            default:
                return true;
        }
    }
}
