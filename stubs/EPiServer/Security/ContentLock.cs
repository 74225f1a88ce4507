// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;

namespace EPiServer.Security;

public class ContentLock
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public string LockedBy { get; set; } = string.Empty;
    public DateTime Created { get; set; }
}
