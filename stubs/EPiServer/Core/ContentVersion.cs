// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.Core;

public class ContentVersion
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public string LanguageBranch { get; set; } = string.Empty;
    public VersionStatus Status { get; set; }
    public DateTime Saved { get; set; }
    public string? SavedBy { get; set; }
}
