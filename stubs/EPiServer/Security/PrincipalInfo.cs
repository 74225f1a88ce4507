// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Security.Claims;
using System.Security.Principal;
namespace EPiServer.Security;

/// <summary>The signed-in user of the current request (anonymous outside a request).</summary>
public static class PrincipalInfo
{
    public static IPrincipal CurrentPrincipal
        => ServiceLocation.ServiceLocator.Current.TryGetExistingInstance(out IPrincipalAccessor accessor) && accessor.Principal is { } principal
            ? principal
            : new ClaimsPrincipal(new ClaimsIdentity());
}
