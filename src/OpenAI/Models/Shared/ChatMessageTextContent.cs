/*
 * A text part of a chat message's content.
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Shared;

public class ChatMessageTextContent(string text) : IChatMessageContent
{
    [JsonPropertyName("type")]
    public string Type => "text";

    [JsonPropertyName("text")]
    public string Text { get; } = text;
}
