// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.DataAbstraction;

public class TemplateModel
{
    public string Name { get; set; } = string.Empty;
    public Type? TemplateType { get; set; }
    public Type? ModelType { get; set; }
}
