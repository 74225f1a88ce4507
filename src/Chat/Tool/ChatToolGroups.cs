/*
 * Five snake_case string keys naming the chat tool groups, one per data source the tools read.
 */
namespace Dorvatix.CMS.AiAssistant.Chat.Tool;

internal static class ChatToolGroups
{
    public const string GoogleSearchConsole = "google_search_console";
    public const string Page = "page";
    public const string GoogleAnalytics = "google_analytics";
    public const string ContentIssues = "content_issues";
    public const string Assessments = "assessments";
}
