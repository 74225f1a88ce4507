// Part of the CMS stand-in (EPiServer.*): the grid a collection editor shows its items in.
namespace EPiServer.Cms.Shell.UI.ObjectEditing.EditorDescriptors;

public class GridDefinition
{
    /// <summary>Item properties the grid shows no column for.</summary>
    public ICollection<string> ExcludedColumns { get; } = new List<string>();
}
