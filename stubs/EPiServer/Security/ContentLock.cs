// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Security;

public class ContentLock
{
    public string LockedBy { get; set; } = string.Empty;
}
