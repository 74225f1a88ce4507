// Part of the CMS stand-in (EPiServer.*): changes edit-UI metadata after it is built.
namespace EPiServer.Shell.ObjectEditing;

public interface IMetadataExtender
{
    void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes);
}
