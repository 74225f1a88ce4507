/*
 * Holds chat conversations in process memory behind one lock, keyed by id, with a second index
 * from each owner to that owner's current conversation. Callers get or create a conversation and
 * take a timed lease with TryAcquireAsync. They then reserve capacity, append items and release
 * the lease, passing the lease id to every call that changes state. Items and reserved slots are
 * counted per entry and in two store-wide totals, which append, clear, release and delete keep in
 * step. Expired entries stay until a cleanup caller lists them with GetExpiredAsync, leases them
 * in deleting mode and removes them.
 */
using System.Collections.Concurrent;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class InMemoryConversationStore : IConversationStore
{
    /// <summary>
    /// Each touch that counts as activity moves ExpiresAt to now plus this span, so a conversation
    /// lives one day past its last use.
    /// </summary>
    private static readonly TimeSpan TimeToLive = TimeSpan.FromHours(24);
    /// <summary>
    /// A lease lapses this long after it was taken or last renewed by RecordActivityAsync, and the
    /// next acquirer can then take it over.
    /// </summary>
    private static readonly TimeSpan LeaseDuration = TimeSpan.FromMinutes(10);
    /// <summary>
    /// When the lease on an already expired entry is released, deleting acquires and
    /// GetExpiredAsync skip that entry for this span, so a cleanup is not retried at once.
    /// </summary>
    private static readonly TimeSpan CleanupRetryDelay = TimeSpan.FromMinutes(5);

    /// <summary>
    /// All dictionaries, counters and entry fields are read and changed only under this lock, and
    /// no method awaits while holding it.
    /// </summary>
    private readonly object gate = new();
    private readonly Dictionary<Guid, ConversationEntry> entries = new();
    /// <summary>
    /// Points each owner at the conversation GetOrCreateAsync last made for it. An expired target
    /// is overwritten in the index but stays in entries until it is deleted.
    /// </summary>
    private readonly Dictionary<ConversationOwner, Guid> ownerIndex = new();
    private readonly int maximumConversations;
    private readonly int maximumConversationCharacters;
    private readonly int maximumItemsPerUser;
    private readonly Func<DateTimeOffset> clock;
    /// <summary>
    /// Sum of stored items over all entries; reservedItemsTotal is the sum of their ReservedItems,
    /// and the two together are held under a global cap of 100000.
    /// </summary>
    private int totalItems;
    private int reservedItemsTotal;

    public InMemoryConversationStore()
        : this(new ChatOptions())
    {
    }

    /// <summary>
    /// When clock is null the system UTC clock is used, so callers can fix time by passing their
    /// own. Only MaximumConversations is range-checked here.
    /// </summary>
    public InMemoryConversationStore(ChatOptions options, Func<DateTimeOffset>? clock = null)
    {
        if (options.MaximumConversations < 1)
            throw new ArgumentOutOfRangeException(nameof(options), "Chat:MaximumConversations must be greater than zero.");

        maximumConversations = options.MaximumConversations;
        maximumConversationCharacters = options.MaximumConversationCharacters;
        maximumItemsPerUser = options.MaximumStoredItemsPerUser;
        this.clock = clock ?? (() => DateTimeOffset.UtcNow);
    }

    private DateTime UtcNow => clock().UtcDateTime;

    public Task<StoredConversation> GetOrCreateAsync(ConversationOwner owner, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        lock (gate)
        {
            var now = UtcNow;
            // A live conversation for this owner is reused and its expiry extended, while a
            // missing or expired one falls through to creation.
            if (ownerIndex.TryGetValue(owner, out var existingId)
                && entries.TryGetValue(existingId, out var existing)
                && existing.ExpiresAt > now)
            {
                existing.UpdatedAt = now;
                existing.ExpiresAt = now.Add(TimeToLive);
                return Task.FromResult(existing.ToModel());
            }

            // Only unexpired entries count against the limit, so expired entries awaiting deletion
            // do not block creation; with a limit of 2, one live and three expired entries give 1
            // and creation proceeds.
            var activeCount = entries.Values.Count(entry => entry.ExpiresAt > now);
            if (activeCount >= maximumConversations)
                throw new ConversationStorageLimitException("The in-memory chat conversation limit has been reached.");

            var created = new ConversationEntry(Guid.NewGuid(), owner, now);
            entries.Add(created.Id, created);
            ownerIndex[owner] = created.Id;
            return Task.FromResult(created.ToModel());
        }
    }

    public Task<StoredConversation?> GetByOwnerAsync(
        ConversationOwner owner,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            return Task.FromResult(
                ownerIndex.TryGetValue(owner, out var id)
                && entries.TryGetValue(id, out var entry)
                && entry.ExpiresAt > UtcNow
                    ? entry.ToModel()
                    : null);
        }
    }

    public Task<StoredConversation?> GetAsync(
        Guid conversationId,
        ConversationOwner owner,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            return Task.FromResult(
                IsOwned(conversationId, owner, out var entry) && (entry.ExpiresAt > UtcNow || entry.LeaseId.HasValue)
                    ? entry.ToModel()
                    : null);
        }
    }

    public Task<Guid?> TryAcquireAsync(
        Guid conversationId,
        ConversationOwner owner,
        bool deleting = false,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            var now = UtcNow;
            // A normal acquire needs a live conversation, and a deleting acquire needs an expired
            // one whose retry time has passed. In both modes a lease still in force blocks the
            // call, while a lapsed lease is taken over.
            if (!IsOwned(conversationId, owner, out var entry)
                || (!deleting && entry.ExpiresAt <= now)
                || (deleting
                    && (entry.ExpiresAt > now
                        || (entry.NextCleanupAttemptAt.HasValue
                            && entry.NextCleanupAttemptAt.Value > now)))
                || (entry.LeaseId.HasValue && entry.LeaseUntil > now))
            {
                return Task.FromResult<Guid?>(null);
            }

            // Taking over a lapsed lease returns the earlier holder's reserved slots to the global
            // pool, so the new holder starts with none.
            if (entry.LeaseId.HasValue)
            {
                reservedItemsTotal -= entry.ReservedItems;
                entry.ReservedItems = 0;
            }

            entry.LeaseId = Guid.NewGuid();
            entry.LeaseUntil = now.Add(LeaseDuration);
            return Task.FromResult(entry.LeaseId);
        }
    }

    public Task RecordActivityAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            // Only the current lease holder renews, extending both the conversation's expiry and
            // the lease; a stale lease id changes nothing.
            if (IsOwned(conversationId, owner, out var entry) && entry.LeaseId == leaseId)
            {
                entry.UpdatedAt = UtcNow;
                entry.ExpiresAt = entry.UpdatedAt.Add(TimeToLive);
                entry.LeaseUntil = entry.UpdatedAt.Add(LeaseDuration);
            }
        }

        return Task.CompletedTask;
    }

    public Task RecordReadActivityAsync(
        Guid conversationId,
        ConversationOwner owner,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            var now = UtcNow;
            // Reading extends a live conversation's expiry without needing or renewing a lease,
            // and an expired one is left expired.
            if (IsOwned(conversationId, owner, out var entry) && entry.ExpiresAt > now)
            {
                entry.UpdatedAt = now;
                entry.ExpiresAt = now.Add(TimeToLive);
            }
        }

        return Task.CompletedTask;
    }

    public Task ReleaseAsync(Guid conversationId, Guid leaseId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            // Ownership is not checked here: a matching lease id is enough, and a stale one does
            // nothing.
            if (entries.TryGetValue(conversationId, out var entry) && entry.LeaseId == leaseId)
            {
                var now = UtcNow;
                // Releasing an expired entry without deleting it sets a retry time, which holds
                // back the next cleanup attempt.
                if (entry.ExpiresAt <= now)
                    entry.NextCleanupAttemptAt = now.Add(CleanupRetryDelay);

                reservedItemsTotal -= entry.ReservedItems;
                entry.ReservedItems = 0;
                entry.LeaseId = null;
                entry.LeaseUntil = null;
            }
        }

        return Task.CompletedTask;
    }

    public Task<int> ReleaseAllLeasesAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            // The count is taken before the loop clears anything, and it includes lapsed leases
            // that are still recorded.
            var count = entries.Values.Count(entry => entry.LeaseId.HasValue);
            foreach (var entry in entries.Values)
            {
                reservedItemsTotal -= entry.ReservedItems;
                entry.ReservedItems = 0;
                entry.LeaseId = null;
                entry.LeaseUntil = null;
            }

            return Task.FromResult(count);
        }
    }

    public Task<IReadOnlyList<StoredConversation>> GetExpiredAsync(int limit, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            var now = UtcNow;
            // Returns entries that are expired, free of a lease in force and past any retry time.
            // At most limit of them are returned, in dictionary order, matching the conditions a
            // deleting TryAcquireAsync checks.
            return Task.FromResult<IReadOnlyList<StoredConversation>>(entries.Values
                .Where(entry => entry.ExpiresAt <= now)
                .Where(entry => !entry.LeaseId.HasValue || entry.LeaseUntil <= now)
                .Where(entry => !entry.NextCleanupAttemptAt.HasValue || entry.NextCleanupAttemptAt <= now)
                .Take(limit)
                .Select(entry => entry.ToModel())
                .ToList());
        }
    }

    public Task<IReadOnlyList<AiChatConversationItem>> GetItemsAsync(
        Guid conversationId,
        ConversationOwner owner,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            return Task.FromResult<IReadOnlyList<AiChatConversationItem>>(
                IsOwned(conversationId, owner, out var entry) && entry.ExpiresAt > UtcNow
                    ? entry.Items.ToList()
                    : new List<AiChatConversationItem>());
        }
    }

    public async Task<ConversationMessagePage> GetMessagePageAsync(
        Guid conversationId,
        ConversationOwner owner,
        string? beforeMessageId,
        int pageSize,
        CancellationToken cancellationToken = default)
    {
        if (pageSize < 1)
            throw new ArgumentOutOfRangeException(nameof(pageSize));

        // Items are projected into chat messages and the page is cut from that list, so pageSize
        // counts messages, not stored items. An unowned or expired conversation yields an empty
        // list.
        var messages = ChatConversationHistoryProjector.Project(
            await GetItemsAsync(conversationId, owner, cancellationToken));
        if (beforeMessageId is null)
        {
            // Without a cursor the newest messages are returned: 25 messages and pageSize 10 give
            // latestStart 15, messages 15 to 24, and a true more-flag because 15 > 0.
            var latestStart = Math.Max(0, messages.Count - pageSize);
            return new ConversationMessagePage(
                messages.Skip(latestStart).ToList(),
                latestStart > 0);
        }

        var beforeIndex = messages.FindIndex(message =>
            string.Equals(message.Id, beforeMessageId, StringComparison.Ordinal));
        // An unknown id (-1) or the first message (0) has nothing before it, so an empty page with
        // a false flag is returned.
        if (beforeIndex <= 0)
            return new ConversationMessagePage(new List<AiChatMessage>(), false);

        // beforeIndex 15 with pageSize 10 gives start 5 and messages 5 to 14; beforeIndex 7 gives
        // start 0, messages 0 to 6 and a false flag.
        var start = Math.Max(0, beforeIndex - pageSize);
        return new ConversationMessagePage(
            messages.Skip(start).Take(beforeIndex - start).ToList(),
            start > 0);
    }

    public Task<bool> TryReserveExecutionCapacityAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            if (!IsOwned(conversationId, owner, out var entry)
                || entry.ExpiresAt <= UtcNow
                || entry.LeaseId != leaseId)
            {
                return Task.FromResult(false);
            }

            // A reservation already held under this lease is reused, so repeated calls within one
            // turn reserve only once.
            if (entry.ReservedItems > 0)
                return Task.FromResult(true);

            const int maximumItemsPerTurn = ChatConstants.ReservedItemsPerExecution;
            const int maximumCharactersPerTurn = ChatConstants.MaxMessageLength;
            // A turn is admitted only if a worst case of 64 more items and 12000 more characters
            // still fits. The limits are 10000 items per conversation, the configured character
            // limit, the global cap counting other reservations, and the user's limit over all
            // conversations.
            if (entry.Items.Count + maximumItemsPerTurn > ChatConstants.MaximumConversationItems
                || entry.Characters + maximumCharactersPerTurn > maximumConversationCharacters
                || totalItems + reservedItemsTotal + maximumItemsPerTurn > ChatConstants.MaximumStoredItemsTotal
                || CountUserItems(owner.UserId) + maximumItemsPerTurn > maximumItemsPerUser)
            {
                return Task.FromResult(false);
            }

            // These slots count against the totals until AppendItemsAsync uses them, or until the
            // lease is released or taken over or the entry is deleted.
            entry.ReservedItems = maximumItemsPerTurn;
            reservedItemsTotal += entry.ReservedItems;
            return Task.FromResult(true);
        }
    }

    public Task RecordUsageBaselineAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        AiChatUsageBaseline baseline,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            if (IsOwned(conversationId, owner, out var entry) && entry.LeaseId == leaseId)
            {
                entry.UsageBaseline = baseline;
            }
        }

        return Task.CompletedTask;
    }

    public Task AppendItemsAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        IReadOnlyList<AiChatConversationItem> items,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            var now = UtcNow;
            if (!IsOwned(conversationId, owner, out var entry)
                || entry.ExpiresAt <= now
                || entry.LeaseId != leaseId)
            {
                throw new KeyNotFoundException("The conversation was not found.");
            }

            // Items covered by the reservation were already counted in the global and per-user
            // checks, so only the excess is tested there. 70 items with 64 reserved give 6 new
            // items, while 10 items give none and leave 54 reserved.
            var reservedUsed = Math.Min(items.Count, entry.ReservedItems);

            var newItems = items.Count - reservedUsed;
            var characters = items.Sum(CountCharacters);
            // The item and character limits for this conversation test the whole batch. A batch
            // that fails any check is rejected whole and nothing is changed.
            if (items.Count > ChatConstants.MaximumConversationItems - entry.Items.Count
                || entry.Characters + characters > maximumConversationCharacters
                || totalItems + reservedItemsTotal + newItems > ChatConstants.MaximumStoredItemsTotal
                || CountUserItems(owner.UserId) + newItems > maximumItemsPerUser)
            {
                throw new ConversationStorageLimitException("The in-memory chat message limit has been reached.");
            }

            // Used slots move from reserved to stored, so stored plus reserved stays the same for
            // covered items.
            entry.ReservedItems -= reservedUsed;
            reservedItemsTotal -= reservedUsed;
            entry.Items.AddRange(items);
            entry.Characters += characters;
            totalItems += items.Count;
            entry.UpdatedAt = now;
            entry.ExpiresAt = now.Add(TimeToLive);
        }

        return Task.CompletedTask;
    }

    public Task ClearItemsAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            if (IsOwned(conversationId, owner, out var entry) && entry.LeaseId == leaseId)
            {
                // Clearing drops stored items, characters and the usage baseline but keeps the
                // lease and any reservation.
                totalItems -= entry.Items.Count;
                entry.Items.Clear();
                entry.Characters = 0;
                entry.UsageBaseline = null;
                entry.UpdatedAt = UtcNow;
                entry.ExpiresAt = entry.UpdatedAt.Add(TimeToLive);
            }
        }

        return Task.CompletedTask;
    }

    public Task<bool> DeleteAsync(
        Guid conversationId,
        ConversationOwner owner,
        Guid leaseId,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        lock (gate)
        {
            // Only an expired conversation can be deleted, and only by the holder of its current
            // lease, which a deleting TryAcquireAsync provides.
            if (!IsOwned(conversationId, owner, out var entry)
                || entry.LeaseId != leaseId
                || entry.ExpiresAt > UtcNow)
                return Task.FromResult(false);

            totalItems -= entry.Items.Count;
            reservedItemsTotal -= entry.ReservedItems;
            entries.Remove(conversationId);
            // The owner index entry is removed only while it still points here, since
            // GetOrCreateAsync may already have pointed it at a newer conversation.
            if (ownerIndex.TryGetValue(owner, out var indexedId) && indexedId == conversationId)
                ownerIndex.Remove(owner);
            return Task.FromResult(true);
        }
    }

    private bool IsOwned(Guid conversationId, ConversationOwner owner, out ConversationEntry entry) =>
        entries.TryGetValue(conversationId, out entry!) && entry.Owner == owner;

    /// <summary>
    /// Scans all entries, expired ones included, summing stored and reserved items for this user.
    /// </summary>
    private int CountUserItems(string userId) =>
        entries.Values.Where(entry => entry.Owner.UserId == userId).Sum(entry => entry.Items.Count + entry.ReservedItems);

    /// <summary>
    /// Sums the lengths of text, arguments, output and raw JSON, with null fields counting as zero;
    /// the long cast keeps the sum from overflowing int.
    /// </summary>
    private static long CountCharacters(AiChatConversationItem item) =>
        (long)(item.Text?.Length ?? 0) + (item.Arguments?.Length ?? 0) + (item.Output?.Length ?? 0)
        + (item.RawJson?.Length ?? 0);

    /// <summary>
    /// Mutable state of one conversation, changed only under the store's lock. ToModel gives
    /// callers a snapshot of the metadata without the items.
    /// </summary>
    private sealed class ConversationEntry
    {
        public ConversationEntry(Guid id, ConversationOwner owner, DateTime createdAt)
        {
            Id = id;
            Owner = owner;
            CreatedAt = createdAt;
            UpdatedAt = createdAt;
            ExpiresAt = createdAt.Add(TimeToLive);
            Items = new List<AiChatConversationItem>();
        }

        public Guid Id { get; }
        public ConversationOwner Owner { get; }
        public DateTime CreatedAt { get; }
        public DateTime UpdatedAt { get; set; }
        public DateTime ExpiresAt { get; set; }
        public Guid? LeaseId { get; set; }
        public DateTime? LeaseUntil { get; set; }
        /// <summary>
        /// Set when the lease on an expired entry is released; while this time is in the future,
        /// cleanup skips the entry.
        /// </summary>
        public DateTime? NextCleanupAttemptAt { get; set; }
        /// <summary>
        /// Slots reserved for the current turn by TryReserveExecutionCapacityAsync, or zero when
        /// none are held.
        /// </summary>
        public int ReservedItems { get; set; }
        public long Characters { get; set; }
        public AiChatUsageBaseline? UsageBaseline { get; set; }
        public List<AiChatConversationItem> Items { get; }
        public StoredConversation ToModel() => new(Id, Owner, CreatedAt, UpdatedAt, ExpiresAt, UsageBaseline);
    }
}
