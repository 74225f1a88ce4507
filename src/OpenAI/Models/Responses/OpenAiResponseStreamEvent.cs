/*
 * One server-sent event of a streamed responses call: its type (response.output_text.delta,
 * response.completed, error...), the text delta, the response it completes and an error code.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Responses;

public class OpenAiResponseStreamEvent
{
    [JsonPropertyName("type")]
    public string? Type { get; set; }

    [JsonPropertyName("delta")]
    public string? Delta { get; set; }

    [JsonPropertyName("response")]
    public OpenAiResponse? Response { get; set; }

    [JsonPropertyName("code")]
    public string? Code { get; set; }
}
