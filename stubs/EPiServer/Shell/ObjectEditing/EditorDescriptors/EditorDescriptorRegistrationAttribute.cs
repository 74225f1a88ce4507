// Part of the CMS stand-in (EPiServer.*): registers an editor descriptor for a type and UI hint.
namespace EPiServer.Shell.ObjectEditing.EditorDescriptors;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class EditorDescriptorRegistrationAttribute : Attribute
{
    public Type TargetType { get; set; }

    public string UIHint { get; set; }

    public EditorDescriptorBehavior EditorDescriptorBehavior { get; set; } = EditorDescriptorBehavior.ExtendBase;
}
