/*
 * Registers a memberless class as a shell component, so the editing interface shows the named
 * client widget among the asset panels.
 */
using EPiServer.Shell.ViewComposition;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Components
{
    /// <summary>
    /// All behaviour comes from this attribute's area, category, title and widget path values.
    /// </summary>
    [EPiServer.Shell.ViewComposition.Component(
        PlugInAreas = "/episerver/cms/assets/defaultgroup",
        Categories = "cms",
        Title = "AI Assistant",
        Description = "The Dorvatix AI Assistant panel",
        SortOrder = 1000,
        WidgetType = "dorvatix-cms-aiassistant/NovaAIPanel")]
    public class AiPanelComponent
    {
    }
}
