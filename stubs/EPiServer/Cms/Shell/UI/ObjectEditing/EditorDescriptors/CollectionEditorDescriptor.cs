// Part of the CMS stand-in (EPiServer.*): editor descriptor of list properties (PropertyList<T>).
#nullable disable
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;

public class CollectionEditorDescriptor<T> : EditorDescriptor
    where T : new()
{
    public CollectionEditorDescriptor()
    {
        ClientEditingClass = "epi-cms/contentediting/editors/CollectionEditor";
    }

    public GridDefinition GridDefinition { get; } = new();

    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        base.ModifyMetadata(metadata, attributes);
        metadata.EditorConfiguration["itemType"] = typeof(T).FullName;
        metadata.EditorConfiguration["gridDefinition"] = new { excludedColumns = GridDefinition.ExcludedColumns.ToArray() };
    }
}
