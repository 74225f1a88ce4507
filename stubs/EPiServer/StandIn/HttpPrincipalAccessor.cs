// Part of the CMS stand-in (EPiServer.* is not served here): the current user, from the request.
using System.Security.Claims;
using System.Security.Principal;
using EPiServer.Security;
using Microsoft.AspNetCore.Http;

namespace EPiServer.StandIn;

/// <summary>The request's user; outside a request (scheduled jobs, start) the one set on this
/// async flow, else an anonymous principal.</summary>
public class HttpPrincipalAccessor(IHttpContextAccessor httpContextAccessor) : IPrincipalAccessor
{
    private static readonly AsyncLocal<IPrincipal?> Current = new();

    public IPrincipal Principal
    {
        get => httpContextAccessor.HttpContext?.User ?? Current.Value ?? new ClaimsPrincipal(new ClaimsIdentity());
        set
        {
            if (httpContextAccessor.HttpContext is { } context && value is ClaimsPrincipal claims) context.User = claims;
            else Current.Value = value;
        }
    }
}
