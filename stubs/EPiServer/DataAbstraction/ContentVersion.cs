// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

/// <summary>One saved version of a content item in a language.</summary>
public class ContentVersion
{
    public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
    public string Name { get; set; } = string.Empty;
    public string LanguageBranch { get; set; } = string.Empty;
    public VersionStatus Status { get; set; }
    public DateTime Saved { get; set; }
    public string? SavedBy { get; set; }
    public bool IsCommonDraft { get; set; }
    public bool IsMasterLanguageBranch { get; set; }
}
