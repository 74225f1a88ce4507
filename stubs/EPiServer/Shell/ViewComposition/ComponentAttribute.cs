// Part of the CMS stand-in (EPiServer.*): declares an edit-UI component (gadget) on a class.
namespace EPiServer.Shell.ViewComposition;

[AttributeUsage(AttributeTargets.Class)]
public class ComponentAttribute : Attribute
{
    public string Title { get; set; }

    public string Description { get; set; }

    /// <summary>Comma-separated plug-in areas.</summary>
    public string PlugInAreas { get; set; }

    /// <summary>Comma-separated categories.</summary>
    public string Categories { get; set; }

    public int SortOrder { get; set; }

    public string WidgetType { get; set; }
}
