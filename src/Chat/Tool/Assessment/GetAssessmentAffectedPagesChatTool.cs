/*
 * Exposes a read-only chat tool that pages through the pages hit by one page-scope assessment
 * rule. The static JSON schema tells the model which arguments to send. Definition pairs that
 * schema with the tool name and a description. ExecuteAsync hands the model's raw arguments to
 * AssessmentChatService, which returns the JSON text the model reads. The class keeps no state
 * apart from the injected service.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment;

internal sealed class GetAssessmentAffectedPagesChatTool : IChatTool
{
    /// <summary>
    /// Every property is listed under required and additionalProperties is false, so the model must
    /// send all six keys and no others; only language may be null. scope allows just "page" because
    /// site-scope results carry no page lists. page_size is capped at 50 to match the paging limit
    /// in the description.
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
            ["rule_id"] = new Dictionary<string, object>
            {
                ["type"] = "string",
                ["format"] = "uuid"
            },
            ["scope"] = new Dictionary<string, object>
            {
                ["type"] = "string",
                ["enum"] = new[] { "page" }
            },
            ["language"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "string", "null" },
                ["description"] = "Use the language shown in the page-scope summary."
            },
            ["page"] = new Dictionary<string, object>
            {
                ["type"] = "integer",
                ["minimum"] = 1
            },
            ["page_size"] = new Dictionary<string, object>
            {
                ["type"] = "integer",
                ["minimum"] = 1,
                ["maximum"] = 50
            }
        },
        ["required"] = new[]
        {
            "assessment_type",
            "rule_id",
            "scope",
            "language",
            "page",
            "page_size"
        },
        ["additionalProperties"] = false
    };

    /// <summary>
    /// Does the reading and formatting; this class only forwards to it.
    /// </summary>
    private readonly AssessmentChatService _service;

    public GetAssessmentAffectedPagesChatTool(AssessmentChatService service)
    {
        _service = service;
    }

    public string ChatToolGroup => "assessments";

    public ChatToolScope Scope => ChatToolScopes.GetAssessmentAffectedPages;

    /// <summary>
    /// A new definition is built on every read, but all of them share the one static Parameters
    /// dictionary, so a change to that dictionary shows up in every definition.
    /// </summary>
    public AiChatToolDefinition Definition => new()
    {
        Name = "get_assessment_affected_pages",
        Description = "List pages affected by an exact page-scope Assessment rule ID from the current site and caller's authorized profiles. " +
            "Use the same type and language from the page-scope summary. Site-scope results do not provide affected-page lists. " +
            "Paginated to 50 pages; read-only. Return shape (success): " +
            "{ \"status\", \"assessment_type\", \"scope\", \"rule_id\", \"language\", \"page\", \"page_size\", \"total_count\", " +
            "\"items\": [{ \"issue_page_id\", \"content_id\", \"language\", \"title\", \"url\", \"checks\" }] }. " +
            "Use an item's content_id and language with get_page_assessment to inspect that page. Empty results use the same shape with items=[]. " +
            "On failure, return { \"status\": \"error\", \"error\": \"<error code>\" }.",
        Parameters = Parameters
    };

    /// <summary>
    /// siteDefinitionId is ignored, so every site gets the same definition.
    /// </summary>
    public Task<AiChatToolDefinition> GetDefinitionAsync(
        Guid siteDefinitionId,
        CancellationToken cancellationToken = default) => Task.FromResult(Definition);

    /// <summary>
    /// The schema limits are not checked here: call.Arguments reaches the service exactly as the
    /// model sent it.
    /// </summary>
    public Task<string> ExecuteAsync(
        ChatToolExecutionContext context,
        AiChatToolCall call,
        CancellationToken cancellationToken = default)
        => _service.GetAssessmentAffectedPagesAsync(context, call.Arguments, cancellationToken);
}
