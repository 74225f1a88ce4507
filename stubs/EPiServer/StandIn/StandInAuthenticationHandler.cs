// Part of the CMS stand-in (EPiServer.* is not served here): the CMS sign-in; every request is signed in as the user the settings name.
using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace EPiServer.StandIn;

public class StandInAuthenticationHandler(
    IOptionsMonitor<AuthenticationSchemeOptions> schemeOptions,
    ILoggerFactory logger,
    UrlEncoder encoder,
    IOptions<CmsStandInOptions> options)
    : AuthenticationHandler<AuthenticationSchemeOptions>(schemeOptions, logger, encoder)
{
    public const string SchemeName = "CmsStandIn";

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var settings = options.Value;
        if (string.IsNullOrEmpty(settings.UserName)) return Task.FromResult(AuthenticateResult.NoResult());

        var claims = new List<Claim> { new(ClaimTypes.Name, settings.UserName), new(ClaimTypes.NameIdentifier, settings.UserName) };
        claims.AddRange(settings.Roles.Select(role => new Claim(ClaimTypes.Role, role)));
        var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName));
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(principal, SchemeName)));
    }
}
