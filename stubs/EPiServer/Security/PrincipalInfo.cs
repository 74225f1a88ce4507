// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Security.Principal;
using EPiServer.ServiceLocation;

namespace EPiServer.Security;

public static class PrincipalInfo
{
    public static IPrincipal CurrentPrincipal
    {
        get => ServiceLocator.Current.GetInstance<IPrincipalAccessor>().Principal;
        set => ServiceLocator.Current.GetInstance<IPrincipalAccessor>().Principal = value;
    }
}
