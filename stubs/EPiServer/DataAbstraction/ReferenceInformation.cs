// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
using System.Globalization;
using EPiServer.Core;

namespace EPiServer.DataAbstraction;

/// <summary>One link from an owner content item to a referenced one.</summary>
public class ReferenceInformation
{
    public ContentReference OwnerID { get; set; } = ContentReference.EmptyReference;
    public CultureInfo? OwnerLanguage { get; set; }
    public string? OwnerName { get; set; }
    public ContentReference ReferencedID { get; set; } = ContentReference.EmptyReference;
    public CultureInfo? ReferencedLanguage { get; set; }
    public int ReferenceType { get; set; }
}
