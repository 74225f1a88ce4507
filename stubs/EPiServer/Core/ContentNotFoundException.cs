// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public class ContentNotFoundException : Exception
{
    public ContentNotFoundException() : base("Content was not found.") { }
    public ContentNotFoundException(ContentReference contentLink) : base($"Content with id {contentLink} was not found.") => ContentLink = contentLink;
    public ContentReference? ContentLink { get; }
}
