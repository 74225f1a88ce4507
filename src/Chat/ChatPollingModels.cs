/*
 * Shapes the polling reply for a conversation: a timing summary, a list of messages and the state
 * of any execution still running, on top of the shared usage fields.
 */
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

public sealed class ChatConversationSummary
{
    public Guid ChatId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime LastActivityAt { get; set; }
    public DateTime ExpiresAt { get; set; }
}

public sealed class ChatConversationResponse : ChatUsageResponse
{
    public Guid? ExecutionId { get; set; }
    public ChatConversationSummary Conversation { get; set; }
    public string ErrorCode { get; set; }
    public bool HasOlderMessages { get; set; }
    /// <summary>
    /// Starts as an empty list, so a reply with no messages has an empty collection by default
    /// rather than null.
    /// </summary>
    public List<AiChatMessage> Messages { get; set; } = new();
    /// <summary>True while an execution is still active.</summary>
    public bool IsProcessing { get; set; }
    public string ProcessingStatus { get; set; }
    public string ProcessingErrorCode { get; set; }
    public string ProcessingKind { get; set; }
}
