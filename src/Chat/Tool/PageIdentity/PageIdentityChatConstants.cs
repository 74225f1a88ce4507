/*
 * Tool name, lookup error code and the single source value cms for the current page identity tool.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageIdentity;

internal static class PageIdentityChatConstants
{
    public const string ToolName = "get_current_page_identity";

    public static class ErrorCodes
    {
        public const string LookupFailed = "page_identity_lookup_failed";
    }

    public static class Sources
    {
        public const string Cms = "cms";
    }
}
