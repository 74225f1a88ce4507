// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.DataAccess;
using EPiServer.Security;

namespace EPiServer.Core;

/// <summary>Finds or creates the asset folder that belongs to a content item.</summary>
public class ContentAssetHelper(IContentRepository contentRepository)
{
    public virtual ContentAssetFolder GetOrCreateAssetFolder(ContentReference contentLink)
    {
        var owner = contentRepository.Get<IContent>(contentLink);
        var existing = contentRepository.GetChildren<ContentAssetFolder>(ContentReference.EmptyReference)
            .FirstOrDefault(f => f.ContentOwnerID == owner.ContentGuid);
        if (existing != null) return existing;

        var folder = new ContentAssetFolder { ContentOwnerID = owner.ContentGuid, Name = owner.ContentGuid.ToString("N"), ParentLink = ContentReference.EmptyReference };
        folder.ContentLink = contentRepository.Save(folder, SaveAction.Publish, AccessLevel.NoAccess);
        return folder;
    }
}
