// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

/// <summary>Base of all content: a set of properties, which the site's typed properties read and write.</summary>
public abstract class ContentData : IContentData
{
    public virtual PropertyDataCollection Property { get; } = new();

    public virtual object CreateWritableClone() => ContentCloner.Clone(this);
}
