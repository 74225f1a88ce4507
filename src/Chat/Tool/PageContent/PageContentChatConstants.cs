/*
 * Tool name, argument names, error codes and length limits for the page content tool.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageContent;

internal static class PageContentChatConstants
{
    public const string ToolName = "get_page_content";
    /// <summary>
    /// Both limits are plain ints, 128 for a reference and 12000 for content.
    /// </summary>
    public const int MaximumContentReferenceLength = 128;
    public const int MaximumContentLength = 12000;

    public static class Errors
    {
        public const string InvalidArguments = "invalid_arguments";
        public const string ContentLookupFailed = "page_content_lookup_failed";
    }

    public static class ParameterNames
    {
        public const string ContentId = "content_id";
        public const string Language = "language";
        /// <summary>
        /// Last public and last preview are two separate arguments rather than one choice value.
        /// </summary>
        public const string GetLastPublic = "get_last_public";
        public const string GetLastPreview = "get_last_preview";
    }
}
