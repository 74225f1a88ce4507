// Part of the CMS stand-in (EPiServer.*): editor descriptor of string properties.
namespace EPiServer.Shell.ObjectEditing.EditorDescriptors;

public class StringEditorDescriptor : EditorDescriptor
{
    public StringEditorDescriptor()
    {
        ClientEditingClass = "dijit/form/ValidationTextBox";
    }
}
