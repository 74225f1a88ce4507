// Stand-in for the maker's integration API (api/integrations/...) and, behind it, Google's OAuth
// sign-in: the add-on reads the OAuth client settings and the Google Ads developer token here, and
// exchanges, refreshes and revokes OAuth tokens here, because the client secret lives on this
// server. Settings come from the section "IntegrationApi" (defaults below). Sign-in is plain: the
// authorize endpoint issues a one-time code for the email it is given, the token endpoint trades
// that code for an access and a refresh token, and tokens are kept in memory. Google's token
// endpoint for service accounts (POST /google/oauth2/token, a signed JWT assertion traded for an
// access token; the add-on's GoogleServices:TokenServerUrl points here) is stood in for as well.
using System.Collections.Concurrent;
using System.Security.Cryptography;

public static class IntegrationApiEndpoints
{
    private const int AccessTokenLifetimeSeconds = 3600;
    private static readonly ConcurrentDictionary<string, string> CodeEmails = new();
    private static readonly ConcurrentDictionary<string, string> RefreshTokenEmails = new();

    private sealed record TokenRequest(string? Code, string? RefreshToken, string? Token);

    public static void MapIntegrationApi(this WebApplication app)
    {
        var settings = app.Configuration.GetSection("IntegrationApi");
        var api = app.MapGroup("/api/integrations");

        api.MapGet("/GoogleConfiguration/OAuth2", () => Results.Json(new
        {
            clientId = settings["GoogleClientId"] ?? "stand-in-client-id",
            redirectUri = settings["GoogleRedirectUri"] ?? "http://127.0.0.1:5080/",
            responseType = "code",
            scope = "openid email https://www.googleapis.com/auth/webmasters.readonly https://www.googleapis.com/auth/analytics.readonly",
            accessType = "offline",
            prompt = "consent"
        }));

        api.MapGet("/GoogleAds/developer-token", (HttpRequest request) =>
            string.IsNullOrWhiteSpace(request.Headers["x-api-key"])
                ? Results.Unauthorized()
                : Results.Json(new { developerToken = settings["GoogleAdsDeveloperToken"] ?? "stand-in-developer-token" }));

        // The consent page of the stand-in sign-in: it signs in as the given email at once.
        api.MapGet("/GoogleConfiguration/OAuth2/authorize", (string email, string? redirect_uri) =>
        {
            var code = NewToken();
            CodeEmails[code] = email;
            return string.IsNullOrWhiteSpace(redirect_uri)
                ? Results.Json(new { code })
                : Results.Redirect($"{redirect_uri}{(redirect_uri.Contains('?') ? '&' : '?')}code={Uri.EscapeDataString(code)}");
        });

        api.MapPost("/GoogleConfiguration/OAuth2/token", (TokenRequest body) =>
        {
            if (body.Code is null || !CodeEmails.TryRemove(body.Code, out var email))
            {
                return Results.BadRequest(new { error = "invalid_grant" });
            }

            var refreshToken = NewToken();
            RefreshTokenEmails[refreshToken] = email;
            return Results.Json(new { accessToken = NewToken(), refreshToken, expiresIn = AccessTokenLifetimeSeconds, email });
        });

        api.MapPost("/GoogleConfiguration/OAuth2/refresh", (TokenRequest body) =>
            body.RefreshToken is not null && RefreshTokenEmails.ContainsKey(body.RefreshToken)
                ? Results.Json(new { accessToken = NewToken(), expiresIn = AccessTokenLifetimeSeconds })
                : Results.BadRequest(new { error = "invalid_grant" }));

        app.MapPost("/google/oauth2/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            return form["grant_type"] == "urn:ietf:params:oauth:grant-type:jwt-bearer" && form["assertion"].ToString().Split('.').Length == 3
                ? Results.Json(new { access_token = NewToken(), token_type = "Bearer", expires_in = AccessTokenLifetimeSeconds })
                : Results.BadRequest(new { error = "invalid_grant" });
        });

        api.MapPost("/GoogleConfiguration/OAuth2/revoke", (TokenRequest body) =>
            body.Token is not null && RefreshTokenEmails.TryRemove(body.Token, out _)
                ? Results.Ok()
                : Results.BadRequest(new { error = "invalid_token" }));
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
}
