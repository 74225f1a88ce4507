// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Initialization;

public enum HostType
{
    Undefined = 0,
    WebApplication = 1,
    Service = 2,
    TestFramework = 3,
}
