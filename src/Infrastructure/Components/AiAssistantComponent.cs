/*
 * Declares the AI assistant panel for the CMS and Commerce asset areas. When the add-on is off in
 * the host, it keeps the component but strips it to an empty pane that no area shows and users
 * cannot add.
 */
using Dorvatix.CMS.AiAssistant.Infrastructure.Activation;

namespace Dorvatix.CMS.AiAssistant.Infrastructure.Components
{
    using EPiServer.Shell.ViewComposition;

    [Component]
    public sealed class AiAssistantComponent : ComponentDefinitionBase
    {
        public AiAssistantComponent()
            : base("dorvatix-cms-aiassistant/NovaAIPanel")
        {
            Title = "AI Assistant";
            this.Description = "Dorvatix AI Assistant";
            this.Categories = new[] { "cms", "content" };
            this.PlugInAreas = new[]
                               {
                                   "/episerver/cms/assets/defaultgroup",
                                   "/episerver/commerce/assets/defaultgroup"
                               };
            SortOrder = 150;

            // Decided when the component is constructed, not on each request.
            if (!AiAssistantActivation.IsEnabledInHost())
            {
                WidgetType = "dijit/layout/ContentPane";
                PlugInAreas =[];
                IsAvailableForUserSelection = false;
            }
        }
    }
}
