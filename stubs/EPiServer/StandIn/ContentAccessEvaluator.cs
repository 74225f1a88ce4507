// Part of the CMS stand-in (EPiServer.* is not served here): content access rights.
using System.Security.Principal;
using EPiServer.Core;
using EPiServer.Security;
using Microsoft.Extensions.Options;

namespace EPiServer.StandIn;

/// <summary>Everyone may read; signed-in users in an editor role (settings) may do the rest.</summary>
public class ContentAccessEvaluator(IOptions<CmsStandInOptions> options, IPrincipalAccessor principalAccessor) : IContentAccessEvaluator
{
    /// <summary>A null principal means the current user (the add-on passes null for it).</summary>
    public bool HasAccess(IContent content, IPrincipal principal, AccessLevel access)
    {
        principal ??= principalAccessor.Principal;
        if (access is AccessLevel.NoAccess or AccessLevel.Read) return true;
        return principal?.Identity?.IsAuthenticated == true && options.Value.EditorRoles.Any(principal.IsInRole);
    }
}
