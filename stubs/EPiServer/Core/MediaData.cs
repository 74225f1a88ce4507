// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;
using EPiServer.Framework.Blobs;
namespace EPiServer.Core;

public class MediaData : ContentData, IContent, IBinaryStorable, ILocalizable, IVersionable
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
    public string? MimeType { get; set; }
    public Blob? BinaryData { get; set; }
}
