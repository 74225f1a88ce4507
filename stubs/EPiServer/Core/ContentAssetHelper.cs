// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

/// <summary>Finds or creates the folder that holds a content item's own assets.</summary>
public class ContentAssetHelper
{
    private readonly IContentRepository _repository;

    public ContentAssetHelper(IContentRepository repository) => _repository = repository;

    public virtual ContentAssetFolder? GetOrCreateAssetFolder(ContentReference contentLink)
    {
        if (!_repository.TryGet(contentLink, out IContent owner)) return null;
        var existing = _repository.GetChildren<ContentAssetFolder>(contentLink).FirstOrDefault(f => f.ContentOwnerID == owner.ContentGuid);
        if (existing is not null) return existing;
        var folder = new ContentAssetFolder { Name = "For This " + owner.Name, ParentLink = contentLink, ContentOwnerID = owner.ContentGuid, ContentGuid = Guid.NewGuid() };
        folder.ContentLink = _repository.Save(folder, EPiServer.DataAccess.SaveAction.Publish, EPiServer.Security.AccessLevel.NoAccess);
        return folder;
    }
}
