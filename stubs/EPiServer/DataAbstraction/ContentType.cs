// Part of the CMS stand-in (EPiServer.* is not served here): written from the add-on's callers.

namespace EPiServer.DataAbstraction;

/// <summary>A content type: the site's class (ModelType) and its property definitions.</summary>
public class ContentType
{
    public int ID { get; set; }
    public Guid GUID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    public string? Description { get; set; }
    public Type ModelType { get; set; }
    public string ModelTypeString => ModelType?.AssemblyQualifiedName ?? string.Empty;
    public string FullName => ModelType?.FullName ?? Name;
    public ContentTypeBase Base { get; set; } = ContentTypeBase.Undefined;
    public IList<PropertyDefinition> PropertyDefinitions { get; set; } = new List<PropertyDefinition>();
}
