// Part of the CMS stand-in (EPiServer.*): base of the edit-UI editor descriptors.
namespace EPiServer.Shell.ObjectEditing.EditorDescriptors;

public class EditorDescriptor
{
    /// <summary>The client-side editor widget this descriptor gives its properties.</summary>
    public string ClientEditingClass { get; set; }

    public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        if (!string.IsNullOrEmpty(ClientEditingClass))
        {
            metadata.ClientEditingClass = ClientEditingClass;
        }
    }
}
