/*
 * Defines the data passed to and from chat service connectors, along with token-estimate and
 * usage-baseline records. A request carries conversation items, tool outputs and tool definitions.
 * A response returns text, tool calls, raw output items and continuation items, with optional
 * usage and rate-limit data. A stream update can carry a text delta, a completed response or
 * rate-limit data. Tool calls and tool outputs share a CallId, which links an output sent in a
 * later request to the call it answers.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.TextSuggestions;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

/// <summary>
/// Describes the backend-side estimate for a chat request's input tokens.
/// </summary>
/// <param name="InputTokens">Pessimistic model input token estimate.</param>
/// <param name="EstimatedInputTokens">Pessimistic input estimate scaled by estimator uncertainty.</param>
/// <param name="ModelKey">Model family/key used to select estimator calibration.</param>
/// <param name="Estimator">Backend estimator identifier/version.</param>
/// <param name="ReplayedOutputTokens">Reported previous assistant output tokens charged again while replayed.</param>
public sealed record AiChatInputEstimate(int InputTokens, int EstimatedInputTokens, string ModelKey, string Estimator, long ReplayedOutputTokens = 0);

/// <summary>
/// Response body usage values used as an input-token baseline/watermark, together with
/// the request and response boundary they represent.
/// </summary>
/// <param name="InputTokens">Response-body <c>usage.input_tokens</c> value.</param>
/// <param name="OutputTokens">Response-body <c>usage.output_tokens</c> value.</param>
/// <param name="EstimatedInputTokens">Backend estimate associated with the baseline.</param>
/// <param name="ModelKey">Model family/key associated with the baseline.</param>
/// <param name="Estimator">Input estimator identifier/version associated with the baseline.</param>
/// <param name="InputItemIds">Content item IDs already represented by the baseline input.</param>
/// <param name="RequestDefinitionFingerprint">Fingerprint of the previous request definition.</param>
/// <param name="OutputResponseId">Assistant response ID represented by the OutputItems boundary.</param>
/// <param name="OutputItemCount">Assistant response OutputItems already represented by the baseline.</param>
/// <param name="CachedInputTokens">Response-body <c>usage.input_tokens_details.cached_tokens</c>, when reported.</param>
/// <param name="ReasoningOutputTokens">Response-body <c>usage.output_tokens_details.reasoning_tokens</c>, when reported.</param>
/// <param name="TotalTokens">Response-body <c>usage.total_tokens</c>, when reported.</param>
public sealed record AiChatUsageBaseline(long InputTokens, long OutputTokens, int EstimatedInputTokens, string ModelKey, string Estimator, IReadOnlyList<string>? InputItemIds = null, string? RequestDefinitionFingerprint = null, string? OutputResponseId = null, int OutputItemCount = 0, long? CachedInputTokens = null, long? ReasoningOutputTokens = null, long? TotalTokens = null);

/// <summary>
/// Mutable, with string members defaulting to empty rather than null; only ErrorCode is nullable.
/// </summary>
public sealed class AiChatMessage
{
    public string Id { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public bool IsError { get; set; }
    public string? ErrorCode { get; set; }
}

/// <summary>
/// Init-only. The three collections default to empty arrays, so callers can enumerate them without
/// null checks unless an initializer sets one to null.
/// </summary>
public sealed class AiChatRequest
{
    public string? Instructions { get; init; }
    public string? RepairInstructions { get; init; }
    public string? RequestId { get; init; }
    public string? ChatUserId { get; init; }
    public IReadOnlyList<AiChatConversationItem> Items { get; init; } = Array.Empty<AiChatConversationItem>();
    public IReadOnlyList<AiChatToolOutput> ToolOutputs { get; init; } = Array.Empty<AiChatToolOutput>();
    public IReadOnlyList<AiChatToolDefinition> Tools { get; init; } = Array.Empty<AiChatToolDefinition>();
}

/// <summary>
/// The lists are created per instance and stay mutable, so they can be filled after construction.
/// Usage and the rate-limit fields are fixed at initialization and are null when not supplied.
/// </summary>
public sealed class AiChatResponse
{
    public string ResponseId { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public bool IsRefusal { get; set; }
    public List<AiChatToolCall> ToolCalls { get; set; } = new();
    /// <summary>
    /// Elements are untyped objects, so readers must test each item's runtime type.
    /// </summary>
    public List<object> OutputItems { get; set; } = new();
    public List<AiChatConversationItem> ContinuationItems { get; set; } = new();
    public AiChatUsage? Usage { get; init; }
    public RateLimit? RateLimit { get; init; }
    public DateTimeOffset? RateLimitObservedAt { get; init; }
}

/// <summary>
/// Every member is optional and nothing here makes them exclusive, so one update may hold any
/// combination of them, or none.
/// </summary>
public sealed class AiChatStreamUpdate
{
    public string? TextDelta { get; init; }
    public AiChatResponse? CompletedResponse { get; init; }
    public RateLimit? RateLimit { get; init; }
    public DateTimeOffset? RateLimitObservedAt { get; init; }
}

public sealed class AiChatToolDefinition
{
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    /// <summary>
    /// The property is init-only but the dictionary itself is mutable, so entries can still be
    /// added after construction.
    /// </summary>
    public Dictionary<string, object> Parameters { get; init; } = new();
    public bool IsAuthorized { get; init; }
}

public sealed class AiChatToolOutput
{
    public string CallId { get; init; } = string.Empty;
    public string Output { get; init; } = string.Empty;
}

public sealed class AiChatToolCall
{
    public string CallId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    /// <summary>
    /// When never set this holds default(JsonElement), whose ValueKind is Undefined; reading its
    /// contents then throws InvalidOperationException.
    /// </summary>
    public JsonElement Arguments { get; init; }
}

/// <summary>
/// One flat shape serves every item kind, told apart by Type; members that a kind does not use are
/// left null. Arguments is a raw string here, unlike the parsed JsonElement on AiChatToolCall.
/// </summary>
public sealed class AiChatConversationItem
{
    public string Id { get; init; } = string.Empty;
    public string Type { get; init; } = string.Empty;
    public string? Role { get; init; }
    public string? Text { get; init; }
    public string? CallId { get; init; }
    public string? Name { get; init; }
    public string? Arguments { get; init; }
    public string? Output { get; init; }
    public string? ResponseId { get; init; }
    public string? Status { get; init; }
    public string? ErrorCode { get; init; }
    public string? RawJson { get; init; }
    /// <summary>
    /// Internal, so code outside this assembly can neither read nor set it.
    /// </summary>
    internal bool IsTurnBudget { get; init; }
}

internal static class AiServiceConnectorExtension
{
    /// <summary>
    /// Uses the runtime type, not the interface: a connector class Foo in namespace A.B yields
    /// "A.B.Foo". FullName can be null for some types, and then the simple name is used instead. A
    /// null connector throws NullReferenceException at GetType.
    /// </summary>
    public static string GetSettingValue(this IAiServiceConnector serviceConnector)
    {
        var type = serviceConnector.GetType();

        return type.FullName ?? type.Name;
    }
}
