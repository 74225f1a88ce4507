/*
 * Public contract the chat front end calls for one conversation. It reads configuration, sends a
 * message, compacts, cancels, pages through or resets a conversation, and opens a stream session,
 * all asynchronously and with an optional cancellation token.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

public interface IChatService
{
    Task<ChatConfiguration> GetConfigurationAsync(CancellationToken cancellationToken = default);
    Task<ChatSendResponse> SendAsync(ChatSendRequest request, CancellationToken cancellationToken = default);

    Task<ChatSendResponse> CompactAsync(Guid chatId, CancellationToken cancellationToken = default);

    Task<ChatCancelResponse> CancelAsync(ChatCancelRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The chat id is nullable and the message cursor defaults to null, so callers may omit both.
    /// </summary>
    Task<ChatConversationResponse> GetConversationAsync(Guid? chatId, string beforeMessageId = null, CancellationToken cancellationToken = default);

    Task<ChatCancelResponse> ResetConversationAsync(Guid chatId, CancellationToken cancellationToken = default);

    Task<ChatStreamSession> SubscribeToStreamAsync(Guid chatId, CancellationToken cancellationToken = default);
}
