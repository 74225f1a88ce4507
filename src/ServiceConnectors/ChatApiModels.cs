/*
 * Data shapes for a chat service. A request bundles instructions, earlier conversation items, tool
 * definitions and tool outputs. A response holds text, tool calls, continuation items and token
 * usage, and a stream event holds partial text, a final response or error details under a Type
 * string. Tool parameters and call arguments stay as JsonElement, so their shape is left open.
 * Every class is sealed, init-only and effectively internal because the containing class is
 * internal.
 */
using System.Text.Json;

namespace Dorvatix.CMS.AiAssistant.ServiceConnectors;

internal static class ChatApiModels
{
    /// <summary>
    /// The three lists default to empty, so a request with no history, tools or tool outputs holds
    /// empty lists rather than null; the string fields default to null.
    /// </summary>
    public sealed class CompleteChatRequest
    {
        public string RequestId { get; init; }
        public string ModelConfigurationId { get; init; }
        public string Instructions { get; init; }
        public string RepairInstructions { get; init; }
        public IReadOnlyList<AiChatConversationItem> Items { get; init; } = [];
        public IReadOnlyList<AiChatToolOutput> ToolOutputs { get; init; } = [];
        public IReadOnlyList<AiChatToolDefinition> Tools { get; init; } = [];
    }

    /// <summary>
    /// The string fields default to empty, and MaxOutputTokens stays null unless a value is set.
    /// </summary>
    public sealed class AiModelProfile
    {
        public string Provider { get; init; } = string.Empty;
        public string Model { get; init; } = string.Empty;
        public string ConfigurationId { get; init; } = string.Empty;
        public int? MaxOutputTokens { get; init; }
    }

    /// <summary>
    /// Id and Type default to empty; every other field defaults to null, so an item holds only the
    /// fields that were set on it.
    /// </summary>
    public sealed class AiChatConversationItem
    {
        public string Id { get; init; } = string.Empty;
        public string Type { get; init; } = string.Empty;
        public string Role { get; init; }
        public string Text { get; init; }
        public string CallId { get; init; }
        public string Name { get; init; }
        public string Arguments { get; init; }
        public string Output { get; init; }
        public string ResponseId { get; init; }
        public string RawJson { get; init; }
    }

    public sealed class AiChatToolDefinition
    {
        public string Name { get; init; } = string.Empty;
        public string Description { get; init; } = string.Empty;
        /// <summary>
        /// A JsonElement left at its default has ValueKind Undefined, and most reads on it throw
        /// until a real JSON value is assigned.
        /// </summary>
        public JsonElement Parameters { get; init; }
    }

    public sealed class AiChatToolOutput
    {
        public string CallId { get; init; } = string.Empty;
        public string Output { get; init; } = string.Empty;
    }

    /// <summary>
    /// Usage has no initializer, unlike the list and string fields, so it is null unless set and
    /// readers must allow for that.
    /// </summary>
    public sealed class AiChatResponse
    {
        public string ResponseId { get; init; } = string.Empty;
        public bool IsRefusal { get; init; }
        public string Text { get; init; } = string.Empty;
        public IReadOnlyList<AiChatToolCall> ToolCalls { get; init; } = [];
        public IReadOnlyList<AiChatConversationItem> ContinuationItems { get; init; } = [];
        public AiChatUsage Usage { get; init; }
    }

    /// <summary>
    /// Every field except Type defaults to null, so a reader should check each field before using
    /// it.
    /// </summary>
    public sealed class AiChatStreamEvent
    {
        public string Type { get; init; } = string.Empty;
        public string Text { get; init; }
        public AiChatResponse Response { get; init; }
        public string ErrorCode { get; init; }
        public string ErrorMessage { get; init; }
        public string Reason { get; init; }
        public int? StatusCode { get; init; }
        public AiChatUsage Usage { get; init; }
    }

    public sealed class AiChatToolCall
    {
        public string CallId { get; init; } = string.Empty;
        public string Name { get; init; } = string.Empty;
        /// <summary>
        /// Same as with tool parameters, a default JsonElement here is Undefined and throws on most
        /// reads.
        /// </summary>
        public JsonElement Arguments { get; init; }
    }

    /// <summary>
    /// Plain counts; TotalTokens is stored as given and is not computed from the other two.
    /// </summary>
    public sealed class AiChatUsage
    {
        public int InputTokens { get; init; }
        public int OutputTokens { get; init; }
        public int TotalTokens { get; init; }
    }
}
