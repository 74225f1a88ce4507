// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

/// <summary>The folder holding the assets (media, blocks) that belong to one content item.</summary>
public class ContentAssetFolder : ContentFolder
{
    public Guid ContentOwnerID { get; set; }
}
