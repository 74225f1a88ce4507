// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.Core;

/// <summary>A block: inline in a content area or a property, or shared (then it is loaded as a
/// subclass that also implements <see cref="IContent"/>, made by the content store).</summary>
public class BlockData : ContentData
{
    public override BlockData CreateWritableClone() => (BlockData)base.CreateWritableClone();
}
