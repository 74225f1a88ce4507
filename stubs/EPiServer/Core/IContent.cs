// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public interface IContent : IContentData
{
    string Name { get; set; }
    ContentReference ContentLink { get; set; }
    ContentReference ParentLink { get; set; }
    Guid ContentGuid { get; set; }
    int ContentTypeID { get; set; }
    bool IsDeleted { get; set; }
}
