/*
 * The body of a failed responses call: {"error":{...}}.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;

public class OpenAiApiErrorEnvelope
{
    [JsonPropertyName("error")]
    public ErrorResponse? Error { get; set; }
}
