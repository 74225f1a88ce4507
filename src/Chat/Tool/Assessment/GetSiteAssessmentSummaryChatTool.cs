/*
 * Exposes a read-only chat tool that rolls the saved assessment results for the current site up
 * into grouped counts. It follows the same pattern as the other assessment tools: a static schema,
 * a definition built around it, and an ExecuteAsync that passes everything to
 * AssessmentChatService, which does the work and returns the JSON text.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat.Tool.Assessment;

internal sealed class GetSiteAssessmentSummaryChatTool : IChatTool
{
    /// <summary>
    /// assessment_type lists null both in its type and in its enum, so null is a valid value;
    /// according to the description, it covers all four types at once. group_by has no null option,
    /// limit stays between 1 and 20, and all four keys must be sent.
    /// </summary>
    private static readonly Dictionary<string, object> Parameters = new()
    {
        ["type"] = "object",
        ["properties"] = new Dictionary<string, object>
        {
            ["assessment_type"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "string", "null" },
                ["enum"] = new[] { "seo", "accessibility", "performance", "security", null }
            },
            ["language"] = new Dictionary<string, object>
            {
                ["type"] = new[] { "string", "null" }
            },
            ["group_by"] = new Dictionary<string, object>
            {
                ["type"] = "string",
                ["enum"] = new[] { "severity", "priority", "responsibility", "rule" }
            },
            ["limit"] = new Dictionary<string, object>
            {
                ["type"] = "integer",
                ["minimum"] = 1,
                ["maximum"] = 20
            }
        },
        ["required"] = new[]
        {
            "assessment_type",
            "language",
            "group_by",
            "limit"
        },
        ["additionalProperties"] = false
    };

    private readonly AssessmentChatService _service;

    public GetSiteAssessmentSummaryChatTool(AssessmentChatService service)
    {
        _service = service;
    }

    public string ChatToolGroup => "assessments";

    public ChatToolScope Scope => ChatToolScopes.GetSiteAssessmentSummary;

    /// <summary>
    /// The result nests by assessment type, then by page or site scope, then by language. Each
    /// branch carries its own status, so a language without data reads as unknown while the others
    /// still report success.
    /// </summary>
    public AiChatToolDefinition Definition => new()
    {
        Name = "get_site_assessment_summary",
        Description = "Summarize saved Assessment results for the current site and caller's authorized profiles. " +
            "Groups by severity, priority, responsibility or rule; null type includes all supported types. " +
            "Coverage is unknown when Analyzer does not provide it. Does not scan or change content. Return shape: " +
            "{ \"status\", \"site_definition_id\", \"assessment_type\", \"language\", \"coverage\", \"group_by\", " +
            "\"by_assessment_type\": [{ \"assessment_type\", \"page_scope\": { \"status\", \"by_language\": [{ \"language\", \"status\", \"totals\", \"grouped_results\", \"rules_truncated\" }] }, \"site_scope\": { \"status\", \"by_language\": [{ \"language\", \"status\", \"totals\", \"grouped_results\", \"rules_truncated\" }] } }] }. " +
            "Each scope/language status is success when data exists and unknown otherwise; empty totals and grouped_results are null. " +
            "On failure, return { \"status\": \"error\", \"error\": \"<error code>\" }.",
        Parameters = Parameters
    };

    /// <summary>
    /// Ignores siteDefinitionId and returns the shared definition.
    /// </summary>
    public Task<AiChatToolDefinition> GetDefinitionAsync(
        Guid siteDefinitionId,
        CancellationToken cancellationToken = default) => Task.FromResult(Definition);

    /// <summary>
    /// Arguments go to the service unvalidated, and the service builds the whole response string.
    /// </summary>
    public Task<string> ExecuteAsync(
        ChatToolExecutionContext context,
        AiChatToolCall call,
        CancellationToken cancellationToken = default)
        => _service.GetSiteAssessmentSummaryAsync(context, call.Arguments, cancellationToken);
}
