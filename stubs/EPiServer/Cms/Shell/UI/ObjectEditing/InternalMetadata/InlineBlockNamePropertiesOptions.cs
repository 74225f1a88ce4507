// Part of the CMS stand-in (EPiServer.*): which block properties name an inline block in a content area.
namespace EPiServer.Cms.Shell.UI.ObjectEditing.InternalMetadata;

public class InlineBlockNamePropertiesOptions
{
    public ICollection<string> PropertyNames { get; set; } = new List<string> { "Name", "Heading", "Title" };
}
