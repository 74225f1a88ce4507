/*
 * Reply of a chat completion call, whole or one streamed chunk: each choice holds the message
 * (whole reply) or the delta (stream chunk) and why it finished.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses.ChatCompletions;

/// <summary>
/// Each whole reply and each streamed chunk is read into this type. OpenAiServiceConnectorBase
/// reads only the first choice: its Message for a whole reply, its Delta for a chunk.
/// </summary>
public class CreateChatCompletionResponse : ResponseBase
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("model")]
    public string? Model { get; set; }

    /// <summary>
    /// Starts as an empty list, so a reply with no "choices" member gives FirstOrDefault() null.
    /// The connector then returns empty text rather than throwing.
    /// </summary>
    [JsonPropertyName("choices")]
    public List<ChatCompletionChoice> Choices { get; set; } = new();

    [JsonPropertyName("usage")]
    public CompletionUsage? Usage { get; set; }
}

public class ChatCompletionChoice
{
    [JsonPropertyName("index")]
    public int Index { get; set; }

    [JsonPropertyName("message")]
    public ChatCompletionMessage? Message { get; set; }

    /// <summary>
    /// A stream chunk fills Delta and leaves Message null; a whole reply does the reverse. Read the
    /// member that fits the call.
    /// </summary>
    [JsonPropertyName("delta")]
    public ChatCompletionMessage? Delta { get; set; }

    [JsonPropertyName("finish_reason")]
    public string? FinishReason { get; set; }
}

public class ChatCompletionMessage
{
    [JsonPropertyName("role")]
    public string? Role { get; set; }

    [JsonPropertyName("content")]
    public string? Content { get; set; }
}

/// <summary>
/// The counts are plain ints, so a missing count reads as 0. OpenAiResponseUsage's nullable longs
/// let a missing count be told from zero.
/// </summary>
public class CompletionUsage
{
    [JsonPropertyName("prompt_tokens")]
    public int PromptTokens { get; set; }

    [JsonPropertyName("completion_tokens")]
    public int CompletionTokens { get; set; }

    [JsonPropertyName("total_tokens")]
    public int TotalTokens { get; set; }
}
