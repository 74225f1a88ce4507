/*
 * Page node built for WebPage and for the page subtypes SchemaSerializer maps.
 */
#nullable enable

namespace Dorvatix.CMS.AiAssistant.Schemas
{
    public class WebPage : CreativeWork, IWebPage
    {
    }
}
