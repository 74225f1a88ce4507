/*
 * A reply of the responses endpoint (also the "response" of its stream events): id, status
 * (completed, incomplete, failed...), the output items, token usage and, when it did not complete,
 * the reason or error.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;

public class OpenAiResponse
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("status")]
    public string? Status { get; set; }

    [JsonPropertyName("incomplete_details")]
    public OpenAiResponseIncompleteDetails? IncompleteDetails { get; set; }

    [JsonPropertyName("error")]
    public ErrorResponse? Error { get; set; }

    [JsonPropertyName("output")]
    public List<OpenAiResponseOutputItem> Output { get; set; } = new();

    [JsonPropertyName("usage")]
    public OpenAiResponseUsage? Usage { get; set; }
}

public class OpenAiResponseIncompleteDetails
{
    [JsonPropertyName("reason")]
    public string? Reason { get; set; }
}
