// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAnnotations;

/// <summary>Marks a site class as a content type (read by the stand-in's content type repository).</summary>
[AttributeUsage(AttributeTargets.Class)]
public class ContentTypeAttribute : Attribute
{
    public string? GUID { get; set; }
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
}
