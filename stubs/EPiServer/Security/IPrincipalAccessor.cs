// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Security.Principal;

namespace EPiServer.Security;

public interface IPrincipalAccessor
{
    IPrincipal Principal { get; set; }
}
