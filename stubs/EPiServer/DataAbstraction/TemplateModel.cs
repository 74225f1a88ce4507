// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

/// <summary>A template (view or component) that renders a content type.</summary>
public class TemplateModel
{
    public string Name { get; set; } = string.Empty;
    public Type TemplateType { get; set; }
    public Type? ModelType { get; set; }
    public string[] Tags { get; set; } = [];
}
