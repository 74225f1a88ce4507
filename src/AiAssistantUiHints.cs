/*
 * Holds the UI hint string used to mark a content area as the assistant's FAQ area.
 */
using EPiServer;
using EPiServer.Globalization;
using EPiServer.SpecializedProperties;
using EPiServer.Web;

namespace Dorvatix.CMS.AiAssistant;

public static class AiAssistantUiHints
{
    public const string FaqContentArea = "DorvatixAiAssistantFaqContentArea";
}
