/*
 * Tool name, argument names, paging limits, error codes and resolution filters for the tool that
 * lists pages with content issues, declared in the Chat namespace rather than Chat.Tool.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ListContentIssuePagesConstants
{
    public const string ToolName = "list_content_issue_pages";
    /// <summary>
    /// The default page size of 20 is below the cap of 50.
    /// </summary>
    public const int DefaultPageSize = 20;
    public const int MaximumPageSize = 50;

    /// <summary>
    /// Paging here uses page and page_size, while the single page report uses offset and limit.
    /// </summary>
    public static class Arguments
    {
        public const string Language = "language";
        public const string IssueTypes = "issue_types";
        public const string ResolutionFilter = "resolution_filter";
        public const string Page = "page";
        public const string PageSize = "page_size";
    }

    public static class Errors
    {
        public const string InvalidArguments = "invalid_arguments";
        public const string LanguageRequired = "language_required";
        public const string DataUnavailable = "data_unavailable";
        public const string LookupFailed = "content_issue_page_list_failed";
    }

    /// <summary>
    /// Same three strings as the report tool's filters, kept as separate constants.
    /// </summary>
    public static class ResolutionFilters
    {
        public const string Unresolved = "unresolved";
        public const string Resolved = "resolved";
        public const string All = "all";
    }
}
