// Part of the CMS stand-in (EPiServer.*): base of edit-UI component definitions.
namespace EPiServer.Shell.ViewComposition;

public abstract class ComponentDefinitionBase
{
    protected ComponentDefinitionBase(string widgetType)
    {
        WidgetType = widgetType;
    }

    public string WidgetType { get; set; }

    public string Title { get; set; }

    public string Description { get; set; }

    public string[] Categories { get; set; } = [];

    public string[] PlugInAreas { get; set; } = [];

    public int SortOrder { get; set; }

    public bool IsAvailableForUserSelection { get; set; } = true;
}
