// Part of the CMS stand-in (EPiServer.*): edit-UI metadata of a property or content model.
namespace EPiServer.Shell.ObjectEditing;

public class ExtendedMetadata
{
    public ExtendedMetadata(Type containerType, Type modelType, string propertyName)
    {
        ContainerType = containerType;
        ModelType = modelType;
        PropertyName = propertyName;
    }

    public Type ContainerType { get; set; }

    public Type ModelType { get; set; }

    public string PropertyName { get; set; }

    /// <summary>The client-side editor widget.</summary>
    public string ClientEditingClass { get; set; }

    /// <summary>Settings handed to the client-side editor.</summary>
    public IDictionary<string, object> EditorConfiguration { get; set; } = new Dictionary<string, object>();

    /// <summary>Metadata of the model's own properties.</summary>
    public IEnumerable<ExtendedMetadata> Properties { get; set; } = new List<ExtendedMetadata>();
}
