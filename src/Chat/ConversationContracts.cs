/*
 * Records and an exception for stored chat conversations: the owner pairs an optional user id with
 * a site, and a message page flags whether older messages remain.
 */
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed record ConversationOwner(string? UserId, Guid SiteId);

internal sealed record StoredConversation(
    Guid Id,
    ConversationOwner Owner,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    DateTime ExpiresAt,
    AiChatUsageBaseline? UsageBaseline = null);

internal sealed record ConversationMessagePage(
    List<AiChatMessage> Messages,
    bool HasOlderMessages);

internal sealed class ConversationStorageLimitException : InvalidOperationException
{
    public ConversationStorageLimitException(string message) : base(message)
    {
    }
}
