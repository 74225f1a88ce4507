// Part of the CMS stand-in (EPiServer.*): editor descriptor of link and item collections.
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;

public class ItemCollectionEditorDescriptor : EditorDescriptor
{
    public ItemCollectionEditorDescriptor()
    {
        ClientEditingClass = "epi-cms/contentediting/editors/ItemCollectionEditor";
    }
}
