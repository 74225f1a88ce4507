// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public class ContentAreaItem
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;

    public Guid ContentGuid { get; set; }

    /// <summary>A block stored inside the content area instead of as shared content.</summary>
    public BlockData? InlineBlock { get; set; }

    public IDictionary<string, object> RenderSettings { get; set; } = new Dictionary<string, object>();

    public IContent? LoadContent()
        => !ContentReference.IsNullOrEmpty(ContentLink)
           && ServiceLocation.ServiceLocator.Current.GetInstance<IContentLoader>().TryGet(ContentLink, out IContent content)
            ? content
            : null;
}
