// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public interface IContentLockEvaluator
{
    ContentLock? IsLocked(ContentReference contentLink);
}

public class ContentLock
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public string LockedBy { get; set; } = string.Empty;
    public DateTime Created { get; set; }
}
