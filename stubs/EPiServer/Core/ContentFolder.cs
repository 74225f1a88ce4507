// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public class ContentFolder : ContentData, IContent
{
    public string Name { get => State.Name; set => State.Name = value; }
    public ContentReference ContentLink { get => State.ContentLink; set => State.ContentLink = value; }
    public ContentReference ParentLink { get => State.ParentLink; set => State.ParentLink = value; }
    public Guid ContentGuid { get => State.ContentGuid; set => State.ContentGuid = value; }
    public int ContentTypeID { get => State.ContentTypeID; set => State.ContentTypeID = value; }
    public bool IsDeleted { get => State.IsDeleted; set => State.IsDeleted = value; }
}
