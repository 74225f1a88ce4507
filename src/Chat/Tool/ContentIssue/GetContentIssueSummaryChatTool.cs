/*
 * Exposes the saved content issue summary as a chat tool in the "content_issues" group, gated by
 * its own scope. The tool only declares its schema and description and forwards the call arguments
 * to ContentIssueSummaryService, which does the work.
 */
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.ContentIssue;

internal sealed class GetContentIssueSummaryChatTool : IChatTool
{
    private readonly ContentIssueSummaryService summaryService;
    /// <summary>
    /// A JSON Schema object for the arguments. "language" is required but typed as string or null,
    /// so the model must always send the key, yet may send null to take the page-language default.
    /// additionalProperties false forbids any other keys.
    /// </summary>
    private static readonly Dictionary<string, object> Parameters = new()
    {
        ["type"] = "object", ["properties"] = new Dictionary<string, object>
        {
            ["language"] = new Dictionary<string, object> { ["type"] = new[] { "string", "null" }, ["description"] = "Language to summarize. Defaults to the current page language when available." }
        },
        ["required"] = new[] { "language" }, ["additionalProperties"] = false
    };

    public GetContentIssueSummaryChatTool(ContentIssueSummaryService summaryService) => this.summaryService = summaryService;

    public string ChatToolGroup => "content_issues";
    public ChatToolScope Scope => ChatToolScopes.GetContentIssueSummary;
    public AiChatToolDefinition Definition => new()
    {
        Name = "get_content_issue_summary",
        Description = "Summarize all saved ContentIssue records for the current site and one language. Counts each record once, including records without suggested text and approved records. Groups by issue type, work bucket, and resolution. Resolution is aggregated from page mappings; conflicting mappings are reported as conflict and records without mappings as unknown. Coverage reflects which issue profiles have been scanned. This does not scan or change content. Return { \"status\": \"ok|partial\", \"site_definition_id\": \"...\", \"language\": \"...\", \"coverage\": { \"complete\": true, \"profiles\": [] }, \"summary\": { \"total_records\": 0, \"by_type\": {}, \"by_work_bucket\": {}, \"by_resolution\": {}, \"groups\": [] }, \"warnings\": [] }. On failure, return { \"status\": \"error\", \"error\": \"<error code>\" }.",
        Parameters = Parameters
    };

    /// <summary>
    /// Arguments are forwarded unparsed, and the summary service alone decides defaults, validation
    /// and the response shape.
    /// </summary>
    public Task<string> ExecuteAsync(ChatToolExecutionContext context, AiChatToolCall call, CancellationToken cancellationToken) => summaryService.ExecuteAsync(context, call.Arguments, cancellationToken);
}
