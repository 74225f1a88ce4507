// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Security;

public static class PrincipalAccessorExtensions
{
    public static string CurrentName(this IPrincipalAccessor accessor) => accessor.Principal?.Identity?.Name ?? string.Empty;
}
