// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public class ContentArea
{
    public virtual List<ContentAreaItem> Items { get; } = [];

    public virtual IEnumerable<ContentAreaItem> FilteredItems => Items;

    public int Count => Items.Count;
}
