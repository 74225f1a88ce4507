// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;
namespace EPiServer.Core;

public class PageData : ContentData, IContent, ILocalizable, IVersionable, IChangeTrackable
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public ContentReference ParentLink { get; set; } = ContentReference.EmptyReference;
    public string Name { get; set; } = string.Empty;
    public int ContentTypeID { get; set; }
    public Guid ContentGuid { get; set; }
    public CultureInfo Language { get; set; } = CultureInfo.InvariantCulture;
    public CultureInfo MasterLanguage { get; set; } = CultureInfo.InvariantCulture;
    public VersionStatus Status { get; set; } = VersionStatus.Published;
    public DateTime? StartPublish { get; set; }
    public DateTime? StopPublish { get; set; }
    public PageShortcutType LinkType { get; set; } = PageShortcutType.Normal;
    public string? URLSegment { get; set; }
    public DateTime Created { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime Changed { get; set; }
    public string? ChangedBy { get; set; }
    public DateTime Saved { get; set; }
}
