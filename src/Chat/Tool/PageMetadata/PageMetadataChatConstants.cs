/*
 * Tool name, breadcrumb limit, error codes and warnings for the current page metadata tool.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool.PageMetadata;

internal static class PageMetadataChatConstants
{
    public const string ToolName = "get_current_page_metadata";
    /// <summary>
    /// Breadcrumbs stop at a depth of 20. The truncated and incomplete hierarchy markers sit under
    /// Warnings, apart from ErrorCodes.
    /// </summary>
    public const int MaximumBreadcrumbDepth = 20;

    public static class ErrorCodes
    {
        public const string LookupFailed = "page_metadata_lookup_failed";
        public const string PageNotFound = "page_not_found";
    }

    public static class Warnings
    {
        public const string HierarchyIncomplete = "hierarchy_incomplete";
        public const string HierarchyTruncated = "hierarchy_truncated";
    }
}
