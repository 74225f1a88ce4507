// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

public class ContentUsage
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public string LanguageBranch { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int ContentTypeID { get; set; }
}
