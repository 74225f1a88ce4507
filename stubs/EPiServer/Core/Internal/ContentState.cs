// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;

namespace EPiServer.Core.Internal;

/// <summary>The CMS-side state of a content item (identity, language, version), kept apart from the
/// site's own properties so that they alone show up in <see cref="ContentData.Property"/>.</summary>
public class ContentState
{
    public string Name { get; set; } = string.Empty;
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
    public Guid ContentGuid { get; set; }
    public int ContentTypeID { get; set; }
    public bool IsDeleted { get; set; }
    public CultureInfo Language { get; set; } = CultureInfo.InvariantCulture;
    public CultureInfo MasterLanguage { get; set; } = CultureInfo.InvariantCulture;
    public IEnumerable<CultureInfo> ExistingLanguages { get; set; } = [];
    public VersionStatus Status { get; set; } = VersionStatus.Published;
    public DateTime? StartPublish { get; set; }
    public DateTime? StopPublish { get; set; }
    public DateTime Saved { get; set; }

    public ContentState Clone()
    {
        var clone = (ContentState)MemberwiseClone();
        clone.ContentLink = ContentLink.CreateWritableClone();
        clone.ParentLink = ParentLink.CreateWritableClone();
        return clone;
    }
}
