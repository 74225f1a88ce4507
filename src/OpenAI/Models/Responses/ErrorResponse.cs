/*
 * The provider's error object: {"error":{"message","type","param","code"}}.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;

/// <summary>
/// Filled from the "error" member of ResponseBase, OpenAiResponse and OpenAiApiErrorEnvelope. A
/// blank Message falls back to a localized unknown-error text in the connector.
/// </summary>
public class ErrorResponse
{
    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("param")]
    public string? Param { get; set; }

    [JsonPropertyName("code")]
    public string? Code { get; set; }
}
