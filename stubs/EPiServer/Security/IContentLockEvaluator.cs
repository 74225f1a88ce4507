// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;

namespace EPiServer.Security;

public interface IContentLockEvaluator
{
    ContentLock? IsLocked(ContentReference contentLink);
}
