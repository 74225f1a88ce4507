/*
 * Exposes a read-only chat tool that returns a paged, sortable list of saved page results for one
 * assessment type on the current site. The model fills in the static schema. ExecuteAsync forwards
 * the raw arguments and the execution context to AssessmentChatService, which returns the JSON
 * text. Each item pairs a content_id with a language and a score, so the model can rank and pick
 * out pages.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment;

internal sealed class ListAssessmentPagesChatTool : IChatTool
{
    /// <summary>
    /// Unlike the other assessment schemas, almost every field here is nullable: only
    /// assessment_type must be a real value. The model still has to send every key, but it can pass
    /// null for the filters, paging and sorting to leave them open. The length limits on language
    /// (35) and search_text (256) appear only in the description text, not as schema constraints.
    /// sort_by values are camelCase, unlike the snake_case argument names, and must be sent exactly
    /// as listed.
    /// </summary>
    private static readonly Dictionary<string, object> Parameters = new()
    {
        ["type"] = "object",
        ["properties"] = new Dictionary<string, object>
        {
            ["assessment_type"] = new Dictionary<string, object>
            {
                ["type"] = "string",
                ["enum"] = new[] { "seo", "accessibility", "performance", "security" }
            },
            ["language"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "string", "null" },
                ["description"] = "Optional language filter, up to 35 characters. Use null to include all languages the caller may access."
            },
            ["search_text"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "string", "null" },
                ["description"] = "Optional text filter, up to 256 characters."
            },
            ["page"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "integer", "null" },
                ["minimum"] = 1
            },
            ["page_size"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "integer", "null" },
                ["minimum"] = 1,
                ["maximum"] = 50
            },
            ["sort_by"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "string", "null" },
                ["enum"] = new[] { "siteName", "title", "score", "modifiedDate", null },
                ["description"] = "Use score to sort by the selected assessment's score."
            },
            ["sort_desc"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "boolean", "null" },
                ["description"] = "False sorts ascending; for the lowest score, use sort_by=score and sort_desc=false."
            }
        },
        ["required"] = new[]
        {
            "assessment_type",
            "language",
            "search_text",
            "page",
            "page_size",
            "sort_by",
            "sort_desc"
        },
        ["additionalProperties"] = false
    };

    private readonly AssessmentChatService _service;

    public ListAssessmentPagesChatTool(AssessmentChatService service)
    {
        _service = service;
    }

    public string ChatToolGroup => "assessments";

    public ChatToolScope Scope => ChatToolScopes.ListAssessmentPages;

    /// <summary>
    /// The description repeats the lowest-score recipe from the sort_desc hint: sort_desc=false
    /// sorts ascending, so the lowest score comes first.
    /// </summary>
    public AiChatToolDefinition Definition => new()
    {
        Name = "list_assessment_pages",
        Description = "List saved page assessment results for the current site and caller's authorized profiles. " +
            "Supports language and text filters, page sizes up to 50 items, and sorting by siteName, title, score or modifiedDate. " +
            "For the lowest SEO score, use assessment_type=seo, sort_by=score and sort_desc=false. Does not start a scan or change content. Return shape: " +
            "{ \"status\", \"assessment_type\", \"language\", \"page\", \"page_size\", \"total_count\", " +
            "\"items\": [{ \"issue_page_id\", \"content_id\", \"site_name\", \"language\", \"title\", \"url\", \"score\" }] }. " +
            "Empty results use the same shape with items=[]. " +
            "On failure, return { \"status\": \"error\", \"error\": \"<error code>\" }.",
        Parameters = Parameters
    };

    /// <summary>
    /// The same definition serves every site.
    /// </summary>
    public Task<AiChatToolDefinition> GetDefinitionAsync(
        Guid siteDefinitionId,
        CancellationToken cancellationToken = default) => Task.FromResult(Definition);

    /// <summary>
    /// No defaults or bounds are applied here; whatever the model sent is forwarded as is.
    /// </summary>
    public Task<string> ExecuteAsync(
        ChatToolExecutionContext context,
        AiChatToolCall call,
        CancellationToken cancellationToken = default)
        => _service.ListAssessmentPagesAsync(context, call.Arguments, cancellationToken);
}
