// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.
namespace EPiServer.DataAbstraction;

public class ContentType
{
    public int ID { get; set; }
    public Guid GUID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public Type? ModelType { get; set; }
    public string? ModelTypeString => ModelType?.AssemblyQualifiedName;
    public string FullName => ModelType?.FullName ?? Name;
    public ContentTypeBase Base { get; set; } = ContentTypeBase.Page;
    public List<PropertyDefinition> PropertyDefinitions { get; set; } = [];
}
