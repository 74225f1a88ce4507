// Part of the CMS stand-in (EPiServer.*): where a descriptor runs among those for the same type.
namespace EPiServer.Shell.ObjectEditing.EditorDescriptors;

public enum EditorDescriptorBehavior
{
    ExtendBase,
    OverrideDefault,
    PlaceLast,
    Default,
}
