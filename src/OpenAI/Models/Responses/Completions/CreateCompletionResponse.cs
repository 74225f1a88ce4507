/*
 * Reply of a plain completion call, whole or one streamed chunk: the generated text per choice.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses.ChatCompletions;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses.Completions;

/// <summary>
/// Reuses CompletionUsage from the chat reply types. Error, HttpStatusCode and IsSuccess come from
/// ResponseBase.
/// </summary>
public class CreateCompletionResponse : ResponseBase
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("model")]
    public string? Model { get; set; }

    /// <summary>
    /// Starts as an empty list, so a reply that omits "choices" still gives callers a list to
    /// enumerate.
    /// </summary>
    [JsonPropertyName("choices")]
    public List<CompletionChoice> Choices { get; set; } = new();

    [JsonPropertyName("usage")]
    public CompletionUsage? Usage { get; set; }
}

public class CompletionChoice
{
    [JsonPropertyName("index")]
    public int Index { get; set; }

    [JsonPropertyName("text")]
    public string? Text { get; set; }

    [JsonPropertyName("finish_reason")]
    public string? FinishReason { get; set; }
}
