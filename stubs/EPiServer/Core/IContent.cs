// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public interface IContent : IContentData
{
    ContentReference ContentLink { get; set; }
    ContentReference ParentLink { get; set; }
    string Name { get; set; }
    int ContentTypeID { get; set; }
    Guid ContentGuid { get; set; }
}
