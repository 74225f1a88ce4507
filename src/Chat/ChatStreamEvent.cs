using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

/// <summary>
/// One event in the chat response stream.
/// </summary>
public sealed class ChatStreamEvent : ChatUsageResponse
{
    /// <summary>
    /// Event kind.
    /// </summary>
    public string Type { get; init; } = string.Empty;

    /// <summary>
    /// Text carried by the event.
    /// </summary>
    public string Text { get; init; }

    /// <summary>
    /// Code on a failed event.
    /// </summary>
    public string ErrorCode { get; init; }
}
