// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core.Internal;

namespace EPiServer.Core;

/// <summary>Base of all content. The site's own public properties (those declared outside the CMS
/// stand-in) make up <see cref="Property"/>; their values live on the object itself.</summary>
public abstract class ContentData : IContentData
{
    private PropertyDataCollection? _property;

    /// <summary>Identity, language and version of the item (kept by the content store).</summary>
    internal ContentState State { get; set; } = new();

    public PropertyDataCollection Property => _property ??= PropertyDataCollection.For(this);

    public virtual object CreateWritableClone()
    {
        var clone = (ContentData)MemberwiseClone();
        clone._property = null;
        clone.State = State.Clone();
        foreach (var property in PropertyDataCollection.SiteProperties(GetType()))
        {
            switch (property.GetValue(this))
            {
                case ContentArea area:
                    property.SetValue(clone, area.Copy());
                    break;
                case BlockData block:
                    property.SetValue(clone, block.CreateWritableClone());
                    break;
            }
        }
        return clone;
    }
}
