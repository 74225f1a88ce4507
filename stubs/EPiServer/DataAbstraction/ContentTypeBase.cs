// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

/// <summary>The kind of a content type (page, block, media, folder).</summary>
public readonly record struct ContentTypeBase(string Name)
{
    public static readonly ContentTypeBase Undefined = new(string.Empty);
    public static readonly ContentTypeBase Page = new("Page");
    public static readonly ContentTypeBase Block = new("Block");
    public static readonly ContentTypeBase Media = new("Media");
    public static readonly ContentTypeBase Image = new("Image");
    public static readonly ContentTypeBase Folder = new("Folder");

    public override string ToString() => Name;
}
