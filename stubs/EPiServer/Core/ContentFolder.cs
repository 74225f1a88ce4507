// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public class ContentFolder : ContentData, IContent
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
    public string Name { get; set; } = string.Empty;
    public int ContentTypeID { get; set; }
    public Guid ContentGuid { get; set; }
}
