// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public class BlockData : ContentData
{
    public new BlockData CreateWritableClone() => ContentCloner.Clone(this);
}
