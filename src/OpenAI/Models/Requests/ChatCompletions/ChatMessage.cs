/*
 * One message of a chat completion request: a role (system, user, assistant) and its content,
 * either plain text or, when an image goes with the text, an array of IChatMessageContent parts
 * (written by their runtime type).
 */
using System.Text.Json.Serialization;

namespace Dorvatix.CMS.AiAssistant.OpenAI.Models.Requests.ChatCompletions;

public class ChatMessage
{
    public ChatMessage()
    {
    }

    public ChatMessage(string role, object? content)
    {
        Role = role;
        Content = content;
    }

    [JsonPropertyName("role")]
    public string? Role { get; set; }

    [JsonPropertyName("content")]
    public object? Content { get; set; }
}
