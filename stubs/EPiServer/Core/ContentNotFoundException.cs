// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public class ContentNotFoundException : EPiServerException
{
    public ContentNotFoundException(ContentReference contentLink) : base($"Content with id {contentLink} was not found.") => ContentLink = contentLink;
    public ContentNotFoundException(Guid contentGuid) : base($"Content with guid {contentGuid} was not found.") { }

    public ContentReference? ContentLink { get; }
}
