/*
 * Tracks one AI chat run per chat id from reservation through queueing, execution and a finished
 * state, and fans its streamed output out to listeners. A caller reserves with TryReserve and then
 * calls CommitReservation, which appends the item to a FIFO that a consumer drains through
 * ReadAllAsync. The consumer calls TryStart to move the run to running and obtain its cancellation
 * token. While it runs, usage, text deltas and text snapshots are stored on the entry and written
 * to every subscriber channel, until MarkCompleted, MarkFailed or MarkCancelled sends a final
 * event and closes those channels. All shared state is guarded by one lock, and finished entries
 * are purged 24 hours after they were last read or refreshed.
 */
using System.Threading.Channels;
using Dorvatix.CMS.AiAssistant.Configuration;
using EPiServer.Logging;
using System.Text;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatExecutionQueue
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(ChatExecutionQueue));
    /// <summary>
    /// Retention for finished entries is measured from TerminalAt, which reads and
    /// RefreshTerminalStateRetention push forward, so the 24 hours run from the last touch and not
    /// from when the run ended.
    /// </summary>
    private static readonly TimeSpan TerminalStateLifetime = TimeSpan.FromHours(24);
    private readonly object _sync = new();
    /// <summary>
    /// One entry per chat id. A finished entry stays here until it is removed or expires, so a new
    /// reservation for the same chat replaces it.
    /// </summary>
    private readonly Dictionary<Guid, Entry> _entries = [];
    /// <summary>
    /// FIFO of committed items. Each entry keeps its own node, so a run that ends while still
    /// queued can be unlinked directly without scanning the list.
    /// </summary>
    private readonly LinkedList<ChatWorkItem> _pendingItems = [];
    /// <summary>
    /// Used as a binary signal with a maximum count of 1. It means at least one item may be
    /// pending, not how many are pending.
    /// </summary>
    private readonly SemaphoreSlim _itemsAvailable = new(0, 1);
    /// <summary>
    /// Per-owner timestamps of successful reservations, oldest first, used as a sliding 60-second
    /// window.
    /// </summary>
    private readonly Dictionary<string, Queue<DateTimeOffset>> _recentReservations = new(StringComparer.Ordinal);
    private readonly int _maximumStreamSubscribers;
    private readonly int _maximumStreamSubscribersPerChat;
    private readonly int _maximumStreamSubscribersPerUser;
    private readonly int _maximumActiveExecutionsPerUser;
    private readonly int _maximumSendsPerUserPerMinute;
    private readonly Func<DateTimeOffset> _clock;
    /// <summary>
    /// Count of entries in queued, running or cancelling state. It is incremented only in
    /// TryReserve and decremented only in MarkTerminalLocked.
    /// </summary>
    private int _activeCount;
    /// <summary>
    /// Number of open subscriber channels across all chats. It is checked against the global limit
    /// in Subscribe.
    /// </summary>
    private int _subscriberCount;
    /// <summary>
    /// Cleared once by StopAcceptingAndDrain and never set again, so after shutdown every later
    /// commit is rejected.
    /// </summary>
    private bool _accepting = true;

    public ChatExecutionQueue()
        : this(new ChatOptions())
    {
    }

    public ChatExecutionQueue(DorvatixOptions options)
        : this(options.Chat)
    {
    }

    private ChatExecutionQueue(ChatOptions options)
        : this(options, () => DateTimeOffset.UtcNow)
    {
    }

    /// <summary>
    /// Takes the clock as a parameter. It drives only the per-user send window, while queue
    /// timestamps and retention read the system clock directly.
    /// </summary>
    internal ChatExecutionQueue(ChatOptions options, Func<DateTimeOffset> clock)
    {
        _maximumStreamSubscribers = options.MaximumStreamSubscribers;
        _maximumStreamSubscribersPerChat = options.MaximumStreamSubscribersPerChat;
        _maximumStreamSubscribersPerUser = options.MaximumStreamSubscribersPerUser;
        _maximumActiveExecutionsPerUser = options.MaximumActiveExecutionsPerUser;
        _maximumSendsPerUserPerMinute = options.MaximumSendsPerUserPerMinute;
        _clock = clock;
    }

    /// <summary>
    /// Returns null on success or an error code. The order matters: the per-chat, global and
    /// per-owner checks run before TryRecordReservation, so a rejected request never uses up a rate
    /// slot. A finished entry for the same chat is replaced, and its cancellation source is
    /// disposed first.
    /// </summary>
    public string? TryReserve(ChatWorkItem item)
    {
        lock (_sync)
        {
            RemoveExpiredTerminalEntries();
            if (_entries.TryGetValue(item.ChatId, out Entry? current) && IsActive(current.Status))
            {
                return "chat_busy";
            }

            // Rejects the reservation once 100 runs are active across all users.
            if (_activeCount >= 100)
            {
                return "system_queue_full";
            }

            // Counts this owner's active entries over all chats. For example, with a limit of 2
            // and two chats already running, a third chat gets chat_busy even though that chat
            // itself is idle.
            if (_entries.Values.Count(entry => string.Equals(entry.Owner, item.Owner, StringComparison.Ordinal) && IsActive(entry.Status)) >= _maximumActiveExecutionsPerUser)
            {
                return "chat_busy";
            }

            if (!TryRecordReservation(item.Owner))
            {
                return "rate_limited";
            }

            current?.Cancellation.Dispose();
            var entry = new Entry(item.Message, item.LeaseId, item.Owner) { WorkItem = item, Kind = item.Kind };
            _entries[item.ChatId] = entry;
            _activeCount++;
            return null;
        }
    }

    /// <summary>
    /// Sliding window per owner. With a limit of 5 and sends at seconds 0, 10, 20, 30 and 40, a
    /// send at second 50 is refused. At second 61 the window starts at second 1, the entry from
    /// second 0 is dropped, and the send is accepted. A slot stays counted even if the reservation
    /// later fails to commit.
    /// </summary>
    private bool TryRecordReservation(string owner)
    {
        DateTimeOffset now = _clock();
        DateTimeOffset windowStart = now - TimeSpan.FromSeconds(60);
        // Prunes the queues of every owner, not only the caller's, so owners who have gone idle
        // are removed from the dictionary. The keys are copied to a list first because the loop
        // removes entries.
        foreach (string key in _recentReservations.Keys.ToList())
        {
            Queue<DateTimeOffset> stale = _recentReservations[key];
            while (stale.Count > 0 && stale.Peek() <= windowStart)
            {
                stale.Dequeue();
            }

            if (stale.Count == 0)
            {
                _recentReservations.Remove(key);
            }
        }

        if (!_recentReservations.TryGetValue(owner, out Queue<DateTimeOffset>? reservations))
        {
            reservations = new Queue<DateTimeOffset>();
            _recentReservations[owner] = reservations;
        }

        if (reservations.Count >= _maximumSendsPerUserPerMinute)
        {
            return false;
        }

        reservations.Enqueue(now);
        return true;
    }

    /// <summary>
    /// Must follow a successful TryReserve. It fails if the entry was replaced, has a different
    /// lease or is no longer queued, for example after RequestCancellation. Every failure path
    /// completes InputReady with false so that a waiter is released.
    /// </summary>
    public bool CommitReservation(ChatWorkItem item)
    {
        lock (_sync)
        {
            if (!_entries.TryGetValue(item.ChatId, out Entry? entry) || entry.ExecutionId != item.LeaseId || entry.Status != "queued")
            {
                item.InputReady.TrySetResult(false);
                return false;
            }

            if (!_accepting)
            {
                // During shutdown the reservation is marked failed and also deleted from the
                // dictionary, so no finished state is kept for the chat.
                RemoveReservation(item.ChatId, entry, "system_queue_full");
                item.InputReady.TrySetResult(false);
                return false;
            }

            // The queue wait used by ExpireQueuedExecutions starts at commit time, not at
            // reservation time.
            entry.QueuedAt = DateTimeOffset.UtcNow;
            entry.PendingNode = _pendingItems.AddLast(item);
            SignalItemsAvailable();
            return true;
        }
    }

    /// <summary>
    /// Undoes a reservation that will not run. A still-queued entry is failed with the given code
    /// and removed outright. A cancelling entry is finished as cancelled. A running entry, or one
    /// whose lease does not match, is left alone.
    /// </summary>
    public void CancelReservation(ChatWorkItem item, string errorCode = "request_failed")
    {
        lock (_sync)
        {
            if (!_entries.TryGetValue(item.ChatId, out Entry? entry) || entry.ExecutionId != item.LeaseId)
            {
                return;
            }

            if (entry.Status == "queued")
            {
                RemoveReservation(item.ChatId, entry, errorCode);
            }
            else if (entry.Status == "cancelling")
            {
                MarkTerminalLocked(entry, "cancelled", null);
            }
        }
    }

    /// <summary>
    /// MarkTerminalLocked runs first so that subscribers get the failure event and the active count
    /// drops. Only then are the entry and its cancellation source discarded.
    /// </summary>
    private void RemoveReservation(Guid chatId, Entry entry, string errorCode)
    {
        MarkTerminalLocked(entry, "failed", errorCode);
        _entries.Remove(chatId);
        entry.Cancellation.Dispose();
    }

    /// <summary>
    /// Marks every pending item failed with processing_interrupted, which also unlinks them from
    /// the FIFO. Returns them to the caller. MarkFailed takes the same lock again, which the
    /// reentrant monitor allows.
    /// </summary>
    public List<ChatWorkItem> StopAcceptingAndDrain()
    {
        lock (_sync)
        {
            _accepting = false;
            var items = _pendingItems.ToList();
            foreach (var item in items)
            {
                MarkFailed(item.ChatId, item.LeaseId, "processing_interrupted");
            }

            SignalItemsAvailable();
            return items;
        }
    }

    /// <summary>
    /// Waits on the signal and then takes one item under the lock. If more items remain, the signal
    /// is raised again so the next wait returns at once. An item is yielded even if its entry was
    /// replaced meanwhile, and TryStart then rejects it because the lease no longer matches. The
    /// enumeration ends only when it wakes to an empty FIFO after shutdown, and it raises the signal
    /// again so that every other waiting reader ends too.
    /// </summary>
    public async IAsyncEnumerable<ChatWorkItem> ReadAllAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        while (true)
        {
            await _itemsAvailable.WaitAsync(cancellationToken);
            ChatWorkItem? next = null;
            var stop = false;
            lock (_sync)
            {
                if (_pendingItems.First is not null)
                {
                    next = _pendingItems.First.Value;
                    _pendingItems.RemoveFirst();
                    if (_entries.TryGetValue(next.ChatId, out Entry? entry) && entry.ExecutionId == next.LeaseId)
                    {
                        entry.PendingNode = null;
                    }

                    SignalItemsAvailable();
                }
                else
                {
                    stop = !_accepting;
                    SignalItemsAvailable();
                }
            }

            if (stop)
            {
                yield break;
            }

            if (next is not null)
            {
                yield return next;
            }
        }
    }

    /// <summary>
    /// Releases only when items are pending or shutdown has begun, and the count is zero, which
    /// keeps the semaphore at or below its maximum of 1.
    /// </summary>
    private void SignalItemsAvailable()
    {
        if ((_pendingItems.Count > 0 || !_accepting) && _itemsAvailable.CurrentCount == 0)
        {
            _itemsAvailable.Release();
        }
    }

    private void RemovePendingItem(Entry entry)
    {
        if (entry.PendingNode is null)
        {
            return;
        }

        _pendingItems.Remove(entry.PendingNode);
        entry.PendingNode = null;
    }

    /// <summary>
    /// Fails queued runs whose input is ready and that have waited at least maximumWait since
    /// commit. For example, with a 30-second limit, an item committed at second 0 expires on a
    /// sweep at second 30 or later. The expired items are returned so the caller can finish them.
    /// </summary>
    public List<ChatWorkItem> ExpireQueuedExecutions(DateTimeOffset now, TimeSpan maximumWait)
    {
        lock (_sync)
        {
            var expired = new List<ChatWorkItem>();
            foreach (Entry entry in _entries.Values)
            {
                // Entries without a completed InputReady task, or without a commit time, are
                // skipped, so the timeout counts only once input is ready.
                if (entry.Status != "queued" || entry.WorkItem is null || !entry.QueuedAt.HasValue || !entry.WorkItem.InputReady.Task.IsCompleted)
                {
                    continue;
                }

                if (now - entry.QueuedAt.Value >= maximumWait)
                {
                    expired.Add(entry.WorkItem);
                    MarkTerminalLocked(entry, "failed", "request_timeout");
                }
            }

            return expired;
        }
    }

    /// <summary>
    /// Returns null for unknown or purged chats.
    /// </summary>
    public ChatExecutionSnapshot? GetSnapshot(Guid chatId)
    {
        lock (_sync)
        {
            RemoveExpiredTerminalEntries();
            if (!_entries.TryGetValue(chatId, out Entry? entry))
            {
                return null;
            }

            // Reading a finished entry resets its retention clock, so a chat that keeps being
            // polled is kept.
            if (!IsActive(entry.Status))
            {
                entry.TerminalAt = DateTime.UtcNow;
            }

            // The usage snapshot is taken as terminal only when the run has finished. The sixth
            // argument is true only for a message run that has no input item id recorded yet.
            return new ChatExecutionSnapshot(entry.ExecutionId, entry.Status, entry.ErrorCode, entry.Message, entry.InputItemId, entry.WorkItem?.Kind == ChatWorkKind.Message && entry.InputItemId is null, entry.Kind, entry.Usage.Snapshot(!IsActive(entry.Status)));
        }
    }

    public bool IsActive(Guid chatId)
    {
        lock (_sync)
        {
            return _entries.TryGetValue(chatId, out Entry? entry) && IsActive(entry.Status);
        }
    }

    /// <summary>
    /// This method and the usage methods below apply only while the entry is active and the
    /// execution id matches, so reports arriving late from an ended or replaced run are ignored.
    /// </summary>
    public void RecordContextCompaction(Guid chatId, Guid executionId)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && entry.ExecutionId == executionId && IsActive(entry.Status))
            {
                entry.Usage.RecordContextCompaction();
            }
        }
    }

    public void BeginAiCall(Guid chatId, Guid executionId)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && entry.ExecutionId == executionId && IsActive(entry.Status))
            {
                entry.Usage.BeginCall();
            }
        }
    }

    public void RecordAiCall(Guid chatId, Guid executionId, ServiceConnectors.AiChatUsage usage, TextSuggestions.RateLimit rateLimit, DateTimeOffset? observedAt)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && entry.ExecutionId == executionId && IsActive(entry.Status))
            {
                entry.Usage.RecordUsage(usage);
                entry.Usage.ObserveRateLimit(rateLimit, observedAt);
            }
        }
    }

    public void ObserveRateLimit(Guid chatId, Guid executionId, TextSuggestions.RateLimit rateLimit, DateTimeOffset? observedAt)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && entry.ExecutionId == executionId && IsActive(entry.Status))
            {
                entry.Usage.ObserveRateLimit(rateLimit, observedAt);
            }
        }
    }

    public bool Contains(Guid chatId)
    {
        lock (_sync)
        {
            RemoveExpiredTerminalEntries();
            return _entries.ContainsKey(chatId);
        }
    }

    public void RefreshTerminalStateRetention(Guid chatId)
    {
        RefreshTerminalStateRetention(chatId, DateTime.UtcNow);
    }

    /// <summary>
    /// Has an effect only on finished entries, because active ones have no retention clock.
    /// </summary>
    internal void RefreshTerminalStateRetention(Guid chatId, DateTime refreshedAt)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && !IsActive(entry.Status))
            {
                entry.TerminalAt = refreshedAt;
            }
        }
    }

    /// <summary>
    /// Deltas are accepted only while running, not while cancelling, and empty deltas are ignored.
    /// Each delta is appended to the buffer that new subscribers receive as their initial snapshot.
    /// </summary>
    public void AppendTextDelta(Guid chatId, Guid executionId, string delta)
    {
        if (string.IsNullOrEmpty(delta))
        {
            return;
        }

        lock (_sync)
        {
            if (!_entries.TryGetValue(chatId, out Entry? entry) || entry.ExecutionId != executionId || !string.Equals(entry.Status, "running", StringComparison.Ordinal))
            {
                return;
            }

            entry.StreamingText.Append(delta);
            var streamEvent = new ChatStreamEvent { Type = "delta", Text = delta };
            foreach (Channel<ChatStreamEvent> channel in entry.Subscribers)
            {
                channel.Writer.TryWrite(streamEvent);
            }
        }
    }

    /// <summary>
    /// Replaces the whole buffer and broadcasts it as a snapshot with current usage. It is also
    /// allowed while cancelling, and because the status is active here, the usage snapshot is
    /// non-terminal.
    /// </summary>
    public void ReplaceStreamingText(Guid chatId, Guid executionId, string text)
    {
        lock (_sync)
        {
            if (!_entries.TryGetValue(chatId, out Entry? entry) || entry.ExecutionId != executionId || (!string.Equals(entry.Status, "running", StringComparison.Ordinal) && !string.Equals(entry.Status, "cancelling", StringComparison.Ordinal)))
            {
                return;
            }

            entry.StreamingText.Clear().Append(text);
            var streamEvent = new ChatStreamEvent { Type = "snapshot", Text = text };
            entry.Usage.Snapshot(!IsActive(entry.Status)).ApplyTo(streamEvent);
            foreach (Channel<ChatStreamEvent> channel in entry.Subscribers)
            {
                channel.Writer.TryWrite(streamEvent);
            }
        }
    }

    /// <summary>
    /// Only finished entries can be removed, so an active run always keeps its state and
    /// cancellation source.
    /// </summary>
    public void Remove(Guid chatId)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && !IsActive(entry.Status))
            {
                _entries.Remove(chatId);
                entry.Cancellation.Dispose();
            }
        }
    }

    /// <summary>
    /// The single transition from queued to running. A false result means the item was cancelled,
    /// expired, failed or replaced before it could start, and the caller must not run it.
    /// </summary>
    public bool TryStart(ChatWorkItem item, out CancellationToken cancellationToken)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(item.ChatId, out Entry? entry) && entry.ExecutionId == item.LeaseId && string.Equals(entry.Status, "queued", StringComparison.Ordinal))
            {
                entry.Status = "running";
                cancellationToken = entry.Cancellation.Token;
                return true;
            }

            cancellationToken = default;
            return false;
        }
    }

    /// <summary>
    /// Returns null when the chat or execution is unknown. A finished or already cancelling run
    /// reports its current status without any change.
    /// </summary>
    public ChatCancellationResult? RequestCancellation(Guid chatId, Guid executionId)
    {
        CancellationTokenSource cancellation;
        lock (_sync)
        {
            if (!_entries.TryGetValue(chatId, out Entry? entry) || entry.ExecutionId != executionId)
            {
                return null;
            }

            if (!IsActive(entry.Status) || string.Equals(entry.Status, "cancelling", StringComparison.Ordinal))
            {
                return new ChatCancellationResult(entry.Status, false);
            }

            if (string.Equals(entry.Status, "queued", StringComparison.Ordinal))
            {
                // The InputReady task is captured before MarkTerminalLocked clears WorkItem, so
                // the caller can still observe it.
                Task<bool>? inputReady = entry.WorkItem?.InputReady.Task;
                MarkTerminalLocked(entry, "cancelled", null);
                return new ChatCancellationResult("cancelled", true, inputReady);
            }

            // A running run cannot be stopped here. It is marked cancelling, and listeners are
            // told, while the worker still owns the run and must finish it.
            entry.Status = "cancelling";
            cancellation = entry.Cancellation;
            foreach (Channel<ChatStreamEvent> channel in entry.Subscribers)
            {
                channel.Writer.TryWrite(new ChatStreamEvent { Type = "cancelling" });
            }
        }

        // Cancel runs registered callbacks synchronously, so it is called after the lock is
        // released. The source can be disposed once the lock is gone, and that case is ignored.
        // Callback failures arrive combined in an AggregateException and are only logged.
        try
        {
            cancellation.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
        catch (AggregateException exception)
        {
            Logger.Warning("AI chat cancellation callback failed: chatId={0}, exception={1}.", chatId, exception.GetType().Name);
        }

        return new ChatCancellationResult("cancelling", false);
    }

    public void SetInputItemId(Guid chatId, Guid executionId, string? inputItemId)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && entry.ExecutionId == executionId)
            {
                entry.InputItemId = inputItemId;
            }
        }
    }

    public void MarkCompleted(Guid chatId, Guid executionId)
    {
        MarkTerminal(chatId, executionId, "completed", null);
    }

    public void MarkFailed(Guid chatId, Guid executionId, string errorCode)
    {
        MarkTerminal(chatId, executionId, "failed", errorCode);
    }

    public void MarkCancelled(Guid chatId, Guid executionId)
    {
        MarkTerminal(chatId, executionId, "cancelled", null);
    }

    /// <summary>
    /// Ignored when the entry has already finished or the execution id differs, so only the first
    /// terminal call for a run takes effect.
    /// </summary>
    private void MarkTerminal(Guid chatId, Guid executionId, string status, string? errorCode)
    {
        lock (_sync)
        {
            if (!_entries.TryGetValue(chatId, out Entry? entry) || !IsActive(entry.Status) || entry.ExecutionId != executionId)
            {
                return;
            }

            MarkTerminalLocked(entry, status, errorCode);
        }
    }

    /// <summary>
    /// Caller must hold _sync and must pass an active entry, because the active count is
    /// decremented unconditionally. A run that was cancelling is recorded as cancelled, without an
    /// error code, unless it completed. For example, MarkFailed with request_failed after
    /// RequestCancellation ends as cancelled.
    /// </summary>
    private void MarkTerminalLocked(Entry entry, string status, string? errorCode)
    {
        RemovePendingItem(entry);
        if (string.Equals(entry.Status, "cancelling", StringComparison.Ordinal) && !string.Equals(status, "completed", StringComparison.Ordinal))
        {
            status = "cancelled";
            errorCode = null;
        }

        entry.Status = status;
        entry.ErrorCode = errorCode;
        entry.TerminalAt = DateTime.UtcNow;
        entry.WorkItem = null;
        entry.QueuedAt = null;
        // Each listener gets the final event with terminal usage, and then its channel is
        // completed so its reader loop ends. The text buffer is cleared afterwards, so later
        // subscribers to the finished run see an empty snapshot followed by the terminal event.
        var streamEvent = new ChatStreamEvent { Type = GetTerminalEventType(status), ErrorCode = errorCode };
        entry.Usage.Snapshot(terminal: true).ApplyTo(streamEvent);
        int closedSubscriptions = entry.Subscribers.Count;
        foreach (Channel<ChatStreamEvent> channel in entry.Subscribers)
        {
            channel.Writer.TryWrite(streamEvent);
            channel.Writer.TryComplete();
        }

        entry.Subscribers.Clear();
        _subscriberCount -= closedSubscriptions;
        entry.StreamingText.Clear();
        _activeCount--;
    }

    /// <summary>
    /// Returns null for an unknown chat, or with subscriberLimitReached set when a limit is hit. A
    /// finished run gets a channel-free subscription carrying only the snapshot and its terminal
    /// event, and it does not count against any limit.
    /// </summary>
    public ChatStreamSubscription? Subscribe(Guid chatId, out bool subscriberLimitReached)
    {
        lock (_sync)
        {
            subscriberLimitReached = false;
            RemoveExpiredTerminalEntries();
            if (!_entries.TryGetValue(chatId, out Entry? entry))
            {
                return null;
            }

            if (!IsActive(entry.Status))
            {
                var terminalEvent = new ChatStreamEvent { Type = GetTerminalEventType(entry.Status), ErrorCode = entry.ErrorCode };
                var subscription = new ChatStreamSubscription(this, chatId, entry.StreamingText.ToString(), entry.Usage.Snapshot(terminal: true), null, terminalEvent);
                entry.Usage.Snapshot(terminal: true).ApplyTo(subscription.TerminalEvent!);
                return subscription;
            }

            // Three limits apply: the global count, the count on this chat, and the total on all
            // chats owned by the same user.
            if (_subscriberCount >= _maximumStreamSubscribers
                || entry.Subscribers.Count >= _maximumStreamSubscribersPerChat
                || _entries.Values.Where(other => string.Equals(other.Owner, entry.Owner, StringComparison.Ordinal)).Sum(other => other.Subscribers.Count) >= _maximumStreamSubscribersPerUser)
            {
                subscriberLimitReached = true;
                return null;
            }

            var channel = Channel.CreateUnbounded<ChatStreamEvent>(new UnboundedChannelOptions
            {
                SingleReader = true,
                SingleWriter = false
            });
            entry.Subscribers.Add(channel);
            _subscriberCount++;
            // The cancelling broadcast happened before this channel existed, so a late subscriber
            // is sent it directly.
            if (string.Equals(entry.Status, "cancelling", StringComparison.Ordinal))
            {
                channel.Writer.TryWrite(new ChatStreamEvent { Type = "cancelling" });
            }

            return new ChatStreamSubscription(this, chatId, entry.StreamingText.ToString(), entry.Usage.Snapshot(terminal: false), channel, null);
        }
    }

    /// <summary>
    /// Disposing a subscription detaches its channel from the queue exactly once. A subscription
    /// for a finished run has no channel, so disposing it does nothing.
    /// </summary>
    internal sealed class ChatStreamSubscription : IDisposable
    {
        private readonly ChatExecutionQueue _queue;
        private readonly Guid _chatId;
        private readonly Channel<ChatStreamEvent>? _channel;
        private bool _disposed;
        public ChatStreamSubscription(ChatExecutionQueue queue, Guid chatId, string snapshot, ChatUsageSnapshot usage, Channel<ChatStreamEvent>? channel, ChatStreamEvent? terminalEvent)
        {
            _queue = queue; _chatId = chatId; _channel = channel; Snapshot = snapshot; Usage = usage; Reader = _channel?.Reader; TerminalEvent = terminalEvent;
        }
        public string Snapshot { get; }
        public ChatUsageSnapshot Usage { get; }
        public ChannelReader<ChatStreamEvent>? Reader { get; }
        public ChatStreamEvent? TerminalEvent { get; }
        public void Dispose() { if (_disposed) return; _disposed = true; if (_channel is not null) _queue.Unsubscribe(_chatId, _channel); }
    }

    /// <summary>
    /// Subscribes by chat id and yields nothing when the chat is unknown or a limit is hit. C#
    /// forbids yield inside a try that has a catch, so exceptions from MoveNextAsync are captured,
    /// the inner stream is disposed first, which releases the subscription, and the exception is
    /// then rethrown with its original stack.
    /// </summary>
    public async IAsyncEnumerable<ChatStreamEvent> StreamAsync(Guid chatId, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        ChatStreamSubscription? subscription = Subscribe(chatId, out _);
        if (subscription is null)
        {
            yield break;
        }

        await using IAsyncEnumerator<ChatStreamEvent> activeAsyncEnumerator = StreamAsync(subscription, cancellationToken).GetAsyncEnumerator();
        System.Runtime.ExceptionServices.ExceptionDispatchInfo? streamException = null;
        try
        {
            while (true)
            {
                ChatStreamEvent streamEvent;
                try
                {
                    if (!await activeAsyncEnumerator.MoveNextAsync())
                    {
                        break;
                    }

                    streamEvent = activeAsyncEnumerator.Current;
                }
                catch (Exception exception)
                {
                    streamException = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(exception);
                    break;
                }

                yield return streamEvent;
            }
        }
        finally
        {
            await activeAsyncEnumerator.DisposeAsync();
            streamException?.Throw();
        }
    }

    /// <summary>
    /// Always starts with a snapshot event holding the accumulated text and usage. A finished run
    /// then yields its terminal event and stops.
    /// </summary>
    public async IAsyncEnumerable<ChatStreamEvent> StreamAsync(ChatStreamSubscription subscription, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
    {
        using (subscription)
        {
            var snapshotEvent = new ChatStreamEvent { Type = "snapshot", Text = subscription.Snapshot };
            subscription.Usage.ApplyTo(snapshotEvent);
            yield return snapshotEvent;

            if (subscription.TerminalEvent is not null)
            {
                yield return subscription.TerminalEvent;
                yield break;
            }

            while (true)
            {
                bool canRead;
                var heartbeatDue = false;
                // Each wait lasts at most 15 seconds. A timeout that is not caused by the caller's
                // token produces a heartbeat event, while the caller's own cancellation propagates
                // as OperationCanceledException.
                using (CancellationTokenSource heartbeatCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
                {
                    heartbeatCancellation.CancelAfter(TimeSpan.FromSeconds(15));
                    try
                    {
                        canRead = await subscription.Reader!.WaitToReadAsync(heartbeatCancellation.Token);
                    }
                    catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                    {
                        heartbeatDue = true;
                        canRead = true;
                    }
                }

                if (heartbeatDue)
                {
                    yield return new ChatStreamEvent { Type = "heartbeat" };
                    continue;
                }

                // False means the channel was completed by MarkTerminalLocked. The terminal event
                // was written before completion, so it has already been read.
                if (!canRead)
                {
                    yield break;
                }

                while (subscription.Reader!.TryRead(out ChatStreamEvent? streamEvent))
                {
                    yield return streamEvent;
                }
            }
        }
    }

    /// <summary>
    /// Remove returns false when MarkTerminalLocked has already cleared the set and adjusted the
    /// count, which keeps the counter from being decremented twice.
    /// </summary>
    private void Unsubscribe(Guid chatId, Channel<ChatStreamEvent> channel)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(chatId, out Entry? entry) && entry.Subscribers.Remove(channel))
            {
                _subscriberCount--;
            }
        }
    }

    private void RemoveExpiredTerminalEntries()
    {
        RemoveExpiredTerminalEntries(DateTime.UtcNow);
    }

    /// <summary>
    /// Purges finished entries whose last TerminalAt is more than 24 hours before now and disposes
    /// their cancellation sources. Active entries are never purged.
    /// </summary>
    internal void RemoveExpiredTerminalEntries(DateTime now)
    {
        lock (_sync)
        {
            var cutoff = now - TerminalStateLifetime;
            var expired = _entries
                .Where(pair => !IsActive(pair.Value.Status) && pair.Value.TerminalAt < cutoff)
                .Select(pair => pair.Key)
                .ToList();
            foreach (Guid chatId in expired)
            {
                _entries[chatId].Cancellation.Dispose();
                _entries.Remove(chatId);
            }
        }
    }

    /// <summary>
    /// Queued, running and cancelling count as active. Every other status is a finished state.
    /// </summary>
    private static bool IsActive(string status)
    {
        return status == "queued" || status == "running" || status == "cancelling";
    }

    /// <summary>
    /// Any finished status other than completed or cancelled is reported as failed.
    /// </summary>
    private static string GetTerminalEventType(string status)
    {
        return status switch
        {
            "completed" => "completed",
            "cancelled" => "cancelled",
            _ => "failed"
        };
    }

    /// <summary>
    /// State for one run. ExecutionId holds the lease id from the work item and is the key that
    /// every update must match. WorkItem and QueuedAt are cleared when the run ends.
    /// </summary>
    private sealed class Entry(string message, Guid executionId, string owner)
    {
        public Guid ExecutionId { get; } = executionId;
        public string Owner { get; } = owner;
        public CancellationTokenSource Cancellation { get; } = new();
        public string Message { get; } = message;
        public string Status { get; set; } = "queued";
        public string? ErrorCode { get; set; }
        public string? InputItemId { get; set; }
        public DateTime? TerminalAt { get; set; }
        public DateTimeOffset? QueuedAt { get; set; }
        public ChatWorkItem? WorkItem { get; set; }
        public ChatWorkKind Kind { get; init; }
        public LinkedListNode<ChatWorkItem>? PendingNode { get; set; }
        public ChatUsageAccumulator Usage { get; } = new();
        public StringBuilder StreamingText { get; } = new();
        public HashSet<Channel<ChatStreamEvent>> Subscribers { get; } = [];
    }
}
