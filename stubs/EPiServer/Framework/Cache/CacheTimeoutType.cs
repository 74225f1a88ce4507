// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Framework.Cache;

public enum CacheTimeoutType
{
    Undefined = 0,
    Sliding = 1,
}
