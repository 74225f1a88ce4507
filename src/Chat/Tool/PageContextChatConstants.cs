/*
 * Error code strings for tools that need page context: context missing, context invalid or page
 * not found.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class PageContextChatConstants
{
    public static class ErrorCodes
    {
        public const string PageContextRequired = "page_context_required";
        public const string InvalidContext = "invalid_page_context";
        public const string PageNotFound = "page_not_found";
    }
}
