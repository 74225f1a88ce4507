/*
 * Internal store for chat conversations, each found by owner and id, with a lease id that every
 * write must present. A writer gets the lease from TryAcquireAsync. It passes that id to each
 * write: activity, usage baseline, capacity reservation, appending or clearing items, or deletion.
 * It then hands the id back to ReleaseAsync. The Guid? return means an acquire can come back
 * without a lease. Reading items or a message page, and recording read activity, need no lease.
 * ReleaseAllLeasesAsync and GetExpiredAsync take no owner and span every conversation.
 */
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal interface IConversationStore
{
    Task<StoredConversation> GetOrCreateAsync(ConversationOwner owner, CancellationToken cancellationToken = default);

    Task<StoredConversation> GetByOwnerAsync(ConversationOwner owner, CancellationToken cancellationToken = default);

    Task<StoredConversation> GetAsync(Guid conversationId, ConversationOwner owner, CancellationToken cancellationToken = default);

    /// <summary>
    /// The deleting flag is set at acquire time, and DeleteAsync then needs the lease id returned
    /// here like any other write.
    /// </summary>
    Task<Guid?> TryAcquireAsync(Guid conversationId, ConversationOwner owner, bool deleting = false, CancellationToken cancellationToken = default);

    Task RecordActivityAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        CancellationToken cancellationToken = default);

    Task RecordReadActivityAsync(Guid conversationId, ConversationOwner owner, CancellationToken cancellationToken = default);

    Task ReleaseAsync(Guid conversationId, Guid leaseId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an int count of the released leases and takes no conversation id.
    /// </summary>
    Task<int> ReleaseAllLeasesAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<StoredConversation>> GetExpiredAsync(int limit, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<AiChatConversationItem>> GetItemsAsync(
        Guid conversationId,
        ConversationOwner owner,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// beforeMessageId is a string cursor and pageSize an int, whereas GetItemsAsync returns the
    /// whole item list at once.
    /// </summary>
    Task<ConversationMessagePage> GetMessagePageAsync(
        Guid conversationId,
        ConversationOwner owner,
        string beforeMessageId,
        int pageSize,
        CancellationToken cancellationToken = default);

    Task RecordUsageBaselineAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        AiChatUsageBaseline baseline,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Bound to a lease like the writes, and it answers with a bool, so a caller must check it
    /// before starting work.
    /// </summary>
    Task<bool> TryReserveExecutionCapacityAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        CancellationToken cancellationToken = default);

    Task AppendItemsAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        IReadOnlyList<AiChatConversationItem> items,
        CancellationToken cancellationToken = default);

    Task ClearItemsAsync(Guid conversationId, ConversationOwner owner, Guid leaseId, CancellationToken cancellationToken = default);

    Task<bool> DeleteAsync(Guid conversationId, ConversationOwner owner, Guid leaseId, CancellationToken cancellationToken = default);
}
