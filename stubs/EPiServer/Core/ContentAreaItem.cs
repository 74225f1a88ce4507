// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.ServiceLocation;

namespace EPiServer.Core;

/// <summary>An item of a content area: a link to shared content or an inline block.</summary>
public class ContentAreaItem
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;

    public Guid ContentGuid { get; set; }

    public BlockData InlineBlock { get; set; }

    public IContent LoadContent()
        => !ContentReference.IsNullOrEmpty(ContentLink) && ServiceLocator.Current.GetInstance<IContentLoader>().TryGet(ContentLink, out IContent content) ? content : null!;
}
