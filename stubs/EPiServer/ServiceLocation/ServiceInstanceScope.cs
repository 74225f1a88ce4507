// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.ServiceLocation;

public enum ServiceInstanceScope
{
    Transient = 0,
    Singleton = 1,
}
