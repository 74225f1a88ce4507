/*
 * Names the get_content_issue_summary chat tool, its language argument and its error codes.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

internal static class ContentIssueSummaryConstants
{
    public const string ToolName = "get_content_issue_summary";
    public const string LanguageArgument = "language";

    public static class Errors
    {
        public const string InvalidArguments = "invalid_arguments";
        public const string LanguageRequired = "language_required";
        public const string ContentIssueSummaryFailed = "content_issue_summary_failed";
    }
}
