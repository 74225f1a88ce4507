// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

public class ContentArea
{
    public List<ContentAreaItem> Items { get; set; } = [];

    public IEnumerable<ContentAreaItem> FilteredItems => Items;

    public bool IsEmpty => Items.Count == 0;

    public ContentArea Copy()
    {
        var copy = new ContentArea();
        foreach (var item in Items)
        {
            copy.Items.Add(new ContentAreaItem { ContentLink = item.ContentLink, ContentGuid = item.ContentGuid, InlineBlock = item.InlineBlock?.CreateWritableClone() });
        }
        return copy;
    }
}
