// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;

namespace EPiServer.Core;

/// <summary>
/// Models only these members; the CMS's PageData has many more, such as PageLink and URLSegment.
/// </summary>
public class PageData : ContentData, IContent, ILocalizable, IVersionable
{
    public string Name { get => State.Name; set => State.Name = value; }
    public ContentReference ContentLink { get => State.ContentLink; set => State.ContentLink = value; }
    public ContentReference ParentLink { get => State.ParentLink; set => State.ParentLink = value; }
    public Guid ContentGuid { get => State.ContentGuid; set => State.ContentGuid = value; }
    public int ContentTypeID { get => State.ContentTypeID; set => State.ContentTypeID = value; }
    public bool IsDeleted { get => State.IsDeleted; set => State.IsDeleted = value; }
    public CultureInfo Language { get => State.Language; set => State.Language = value; }
    public CultureInfo MasterLanguage { get => State.MasterLanguage; set => State.MasterLanguage = value; }
    public VersionStatus Status { get => State.Status; set => State.Status = value; }
    public DateTime? StartPublish { get => State.StartPublish; set => State.StartPublish = value; }
    public DateTime? StopPublish { get => State.StopPublish; set => State.StopPublish = value; }
    public PageShortcutType LinkType { get; set; } = PageShortcutType.Normal;
}
