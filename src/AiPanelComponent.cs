/*
 * Empty class whose Component attribute adds the "AI Assistant" panel to the CMS assets area,
 * drawn by the named client widget.
 */
using EPiServer.Shell.ViewComposition;

namespace Dorvatix.CMS.AiAssistant;

[Component(Title = "AI Assistant", Description = "The Dorvatix AI Assistant panel", PlugInAreas = "/episerver/cms/assets/defaultgroup", Categories = "cms", SortOrder = 1000, WidgetType = "dorvatix-cms-aiassistant/NovaAIPanel")]
public class AiPanelComponent
{
}
