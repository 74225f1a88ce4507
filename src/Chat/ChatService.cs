/*
 * The chat front end's service. It checks the request (chat enabled, signed-in user, current site,
 * page on that site), finds or creates the editor's conversation, takes its lease, appends the
 * user's message and queues the run on ChatExecutionQueue, where ChatBackgroundService picks it up.
 * The lease stays held until ChatMessageProcessor ends the run (or the run is cancelled while
 * queued). Reading, cancelling, resetting and streaming check that the conversation belongs to the
 * caller for the current site.
 */
using System.Security.Claims;
using Dorvatix.CMS.AiAssistant.AiTools.Features.SiteDefinitions;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using EPiServer.Core;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Chat;

/// <summary>
/// Holds no per-request state of its own: every public operation that touches a conversation first
/// builds a ConversationOwner (user id plus site id) and passes it to the store, and a null from
/// store.GetAsync for that owner is reported as InvalidConversation. The queue is read for live run
/// state, and the store for persisted items and leases.
/// </summary>
internal sealed class ChatService(
    DorvatixOptions options,
    IConversationStore store,
    ChatExecutionQueue queue,
    IUnifiedApplicationResolver applicationResolver,
    IAiServiceConnectorResolver connectorResolver,
    ChatToolExecutionContextDataFactory contextDataFactory,
    IHttpContextAccessor httpContextAccessor) : IChatService
{
    private static readonly EPiServer.Logging.ILogger Logger = EPiServer.Logging.LogManager.GetLogger(typeof(ChatService));

    private ChatOptions Chat => options.Chat;

    public async Task<ChatConfiguration> GetConfigurationAsync(CancellationToken cancellationToken = default)
    {
        // The default header name stays if no antiforgery service is registered or the tokens
        // carry no header name; in those cases RequestToken is left unset.
        var configuration = new ChatConfiguration { HeaderName = ChatConstants.DefaultAntiforgeryHeader };
        var httpContext = httpContextAccessor.HttpContext;
        var antiforgery = httpContext?.RequestServices.GetService<IAntiforgery>();
        if (httpContext is not null && antiforgery is not null)
        {
            // Tokens are issued before the enabled and connector checks, so a failed configuration
            // response still carries an antiforgery token.
            var tokens = antiforgery.GetAndStoreTokens(httpContext);
            configuration.RequestToken = tokens.RequestToken;
            configuration.HeaderName = tokens.HeaderName ?? configuration.HeaderName;
        }

        // Available is set only at the end of this method, so every early return through Fail
        // leaves it at the value the object was created with and adds only an ErrorCode.
        if (!Chat.Enabled)
            return Fail(configuration, ChatErrorCodes.ChatNotEnabled);

        IAiServiceConnector? connector;
        try
        {
            // Cancellation propagates to the caller, but any other resolver exception is logged
            // and treated like a missing connector, giving NotConfigured rather than an error.
            connector = await connectorResolver.ResolveAsync();
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // The connector setting lives in the database; without it the chat cannot run.
            Logger.Error("AI chat could not resolve the AI service connector.", exception);
            connector = null;
        }

        if (connector is null)
            return Fail(configuration, ChatErrorCodes.NotConfigured);
        // Stateless chat support is the minimum a connector must offer; streaming is an optional
        // capability checked separately below.
        if (connector is not IAiChatStatelessConnector)
            return Fail(configuration, ChatErrorCodes.UnsupportedConnector);

        configuration.Available = true;
        // Both the option and the connector must allow streaming: with StreamingEnabled on but a
        // connector that implements only IAiChatStatelessConnector, this is false.
        configuration.StreamingEnabled = Chat.StreamingEnabled && connector is IAiChatStreamingConnector;
        return configuration;

        static ChatConfiguration Fail(ChatConfiguration configuration, string errorCode)
        {
            configuration.ErrorCode = errorCode;
            return configuration;
        }
    }

    public async Task<ChatSendResponse> SendAsync(ChatSendRequest request, CancellationToken cancellationToken = default)
    {
        // The null-conditional makes a null request take this branch, since
        // IsNullOrWhiteSpace(null) is true; it then fails with a null chat id. An over-long
        // message gets the same generic RequestFailed code.
        if (string.IsNullOrWhiteSpace(request?.Message) || request.Message.Length > ChatConstants.MaxMessageLength)
            return Failed(request?.ChatId, ChatErrorCodes.RequestFailed);

        // A page context whose ContentId is null or empty is dropped, so it counts as no attached
        // page rather than an invalid one.
        var pageContext = request.PageContext is { ContentId.Length: > 0 } ? request.PageContext : null;
        return await QueueAsync(request.ChatId, request.Message, pageContext, ChatWorkKind.Message, cancellationToken);
    }

    /// <summary>
    /// Compaction runs through the same queueing path with an empty message and no page; its kind
    /// is what stops a user item from being appended.
    /// </summary>
    public Task<ChatSendResponse> CompactAsync(Guid chatId, CancellationToken cancellationToken = default)
        => QueueAsync(chatId, string.Empty, null, ChatWorkKind.ManualCompaction, cancellationToken);

    private async Task<ChatSendResponse> QueueAsync(Guid? chatId, string message, ChatPageContextRequest? pageContext, ChatWorkKind kind, CancellationToken cancellationToken)
    {
        if (!Chat.Enabled)
            return Failed(chatId, ChatErrorCodes.ChatNotEnabled);

        var (owner, errorCode) = await GetOwnerAsync(cancellationToken);
        if (owner is null)
            return Failed(chatId, errorCode);

        // An attached page must belong to the owner's site. An unparsable content id, a page with
        // no resolvable site (null Id) and a page on another site all fail as PageOutsideSite.
        if (pageContext is not null)
        {
            if (!ContentReference.TryParse(pageContext.ContentId, out var contentLink))
                return Failed(chatId, ChatErrorCodes.PageOutsideSite);
            // The version is stripped so that the site is resolved for the content item itself and
            // not for a specific version of it.
            var pageSite = await applicationResolver.GetByContentAsync(contentLink.ToReferenceWithoutVersion(), cancellationToken: cancellationToken);
            if (pageSite?.Id != owner.SiteId)
                return Failed(chatId, ChatErrorCodes.PageOutsideSite);
        }

        StoredConversation? conversation;
        try
        {
            // With a chat id, only an existing conversation of this owner is used. Without one,
            // the owner's conversation is fetched or created, which is where the storage limit can
            // be hit.
            conversation = chatId is { } id
                ? await store.GetAsync(id, owner, cancellationToken)
                : await store.GetOrCreateAsync(owner, cancellationToken);
        }
        catch (ConversationStorageLimitException)
        {
            return Failed(chatId, ChatErrorCodes.ConversationStorageLimit);
        }

        if (conversation is null)
            return Failed(chatId, ChatErrorCodes.InvalidConversation);

        // The lease id also serves as the execution id returned to the client and used later by
        // CancelAsync.
        var leaseId = await store.TryAcquireAsync(conversation.Id, owner, cancellationToken: cancellationToken);
        if (leaseId is null)
            return Failed(conversation.Id, ChatErrorCodes.ConversationBusy);

        // The null-forgiving UserId relies on GetOwnerAsync never returning an owner with a blank
        // id. Tool data is captured here because only the live request has an HttpContext; without
        // one the run gets the Empty data.
        var item = new ChatWorkItem(conversation.Id, owner.SiteId, owner.UserId!, leaseId.Value, message, pageContext, CurrentPrincipal, kind)
        {
            ToolContextData = httpContextAccessor.HttpContext is { } httpContext
                ? contextDataFactory.Create(httpContext)
                : ChatToolExecutionContextData.Empty
        };

        // This flag drives both finally blocks. Whenever the item is not committed to the queue,
        // including when an exception propagates, the queue reservation is cancelled and the lease
        // is released with CancellationToken.None, so an aborted request cannot skip the release.
        var queued = false;
        try
        {
            // Storage capacity is reserved under the lease before a queue slot is taken; a refusal
            // is reported as a storage limit.
            if (!await store.TryReserveExecutionCapacityAsync(conversation.Id, owner, leaseId.Value, cancellationToken))
                return Failed(conversation.Id, ChatErrorCodes.ConversationStorageLimit);

            // TryReserve returns an error code on refusal and null when a slot is held for this
            // item.
            var reserveError = queue.TryReserve(item);
            if (reserveError is not null)
                return Failed(conversation.Id, reserveError);

            try
            {
                // Only a real message appends a user item: the stored items and the new message
                // are passed to ChatUserTurn.Build, and its result is appended under the lease.
                if (kind == ChatWorkKind.Message)
                {
                    var userMessage = new AiChatConversationItem
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        Type = "message",
                        Role = "user",
                        Text = message,
                        Status = "completed"
                    };
                    var existing = await store.GetItemsAsync(conversation.Id, owner, cancellationToken);
                    await store.AppendItemsAsync(conversation.Id, owner, leaseId.Value, ChatUserTurn.Build(existing, userMessage), cancellationToken);
                    // The new item's id is recorded against this conversation and lease.
                    queue.SetInputItemId(conversation.Id, leaseId.Value, userMessage.Id);
                }

                // Input is marked ready before the commit; CommitReservation's result alone
                // decides whether the run counts as queued.
                item.InputReady.TrySetResult(true);
                queued = queue.CommitReservation(item);
            }
            catch (ConversationStorageLimitException)
            {
                // A storage limit cancels the reservation with its own error code and reports it.
                // Any other exception still reaches the inner finally and then propagates.
                queue.CancelReservation(item, ChatErrorCodes.ConversationStorageLimit);
                return Failed(conversation.Id, ChatErrorCodes.ConversationStorageLimit);
            }
            finally
            {
                if (!queued)
                    queue.CancelReservation(item);
            }

            // A reservation that could not be committed is reported as a full system queue.
            if (!queued)
                return Failed(conversation.Id, ChatErrorCodes.SystemQueueFull);

            return new ChatSendResponse
            {
                ChatId = conversation.Id,
                ExecutionId = leaseId.Value,
                Status = ChatConstants.ExecutionStatuses.Queued
            };
        }
        finally
        {
            // The processor releases the lease of a queued run when it ends.
            if (!queued)
                await store.ReleaseAsync(conversation.Id, leaseId.Value, CancellationToken.None);
        }
    }

    public async Task<ChatCancelResponse> CancelAsync(ChatCancelRequest request, CancellationToken cancellationToken = default)
    {
        var (owner, errorCode) = await GetOwnerAsync(cancellationToken);
        if (owner is null)
            return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Failed, ErrorCode = errorCode };
        // Ownership is checked before the queue is touched, so one user cannot cancel a run in
        // another user's conversation.
        if (await store.GetAsync(request.ChatId, owner, cancellationToken) is null)
            return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Failed, ErrorCode = ChatErrorCodes.InvalidConversation };

        // A null result means no run matches this chat and execution id pair.
        var result = queue.RequestCancellation(request.ChatId, request.ExecutionId);
        if (result is null)
            return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Failed, ErrorCode = ChatErrorCodes.InvalidExecution };

        // A run cancelled while still queued never reaches the processor, so its lease (the
        // execution id) is released here.
        if (result.WasQueued)
            await store.ReleaseAsync(request.ChatId, request.ExecutionId, cancellationToken);

        var response = new ChatCancelResponse { Status = result.Status };
        // Usage figures from the run snapshot are copied onto the response when there are any.
        queue.GetSnapshot(request.ChatId)?.Usage?.ApplyTo(response);
        return response;
    }

    public async Task<ChatConversationResponse> GetConversationAsync(Guid? chatId, string beforeMessageId = null, CancellationToken cancellationToken = default)
    {
        var (owner, errorCode) = await GetOwnerAsync(cancellationToken);
        if (owner is null)
            return new ChatConversationResponse { ErrorCode = errorCode };

        // Without a chat id the owner's single conversation is looked up. If there is none, the
        // response is empty with no error code, whereas a missing conversation for an explicit id
        // is InvalidConversation.
        var conversation = chatId is { } id
            ? await store.GetAsync(id, owner, cancellationToken)
            : await store.GetByOwnerAsync(owner, cancellationToken);
        if (conversation is null)
            return chatId is null ? new ChatConversationResponse() : new ChatConversationResponse { ErrorCode = ChatErrorCodes.InvalidConversation };

        await store.RecordReadActivityAsync(conversation.Id, owner, cancellationToken);
        // beforeMessageId pages backwards through history,
        // ChatConstants.ConversationMessagePageSize messages at a time; HasOlderMessages tells the
        // client whether to ask for another page.
        var page = await store.GetMessagePageAsync(conversation.Id, owner, beforeMessageId, ChatConstants.ConversationMessagePageSize, cancellationToken);
        var response = new ChatConversationResponse
        {
            Conversation = new ChatConversationSummary
            {
                ChatId = conversation.Id,
                CreatedAt = conversation.CreatedAt,
                LastActivityAt = conversation.UpdatedAt,
                ExpiresAt = conversation.ExpiresAt
            },
            Messages = page.Messages,
            HasOlderMessages = page.HasOlderMessages
        };

        var snapshot = queue.GetSnapshot(conversation.Id);
        if (snapshot is not null)
        {
            response.ExecutionId = snapshot.ExecutionId;
            // IsProcessing comes from the queue's active state, not from the snapshot, since a
            // snapshot can remain after a run ends.
            response.IsProcessing = queue.IsActive(conversation.Id);
            response.ProcessingStatus = snapshot.Status;
            response.ProcessingErrorCode = snapshot.ErrorCode;
            response.ProcessingKind = snapshot.Kind == ChatWorkKind.ManualCompaction
                ? ChatConstants.ProcessingKinds.Compaction
                : ChatConstants.ProcessingKinds.Message;
            snapshot.Usage?.ApplyTo(response);
            // A user message that is queued but not yet stored is shown only on the newest page.
            // Its id is the prefix plus the execution Guid in "N" format, 32 hex digits with no
            // dashes.
            if (snapshot.HasPendingUserInput && beforeMessageId is null && !string.IsNullOrEmpty(snapshot.Message))
            {
                response.Messages.Add(new AiChatMessage { Id = ChatConstants.PendingMessageIdPrefix + snapshot.ExecutionId.ToString("N"), Role = "user", Text = snapshot.Message });
            }
        }

        return response;
    }

    public async Task<ChatCancelResponse> ResetConversationAsync(Guid chatId, CancellationToken cancellationToken = default)
    {
        var (owner, errorCode) = await GetOwnerAsync(cancellationToken);
        if (owner is null)
            return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Failed, ErrorCode = errorCode };
        if (await store.GetAsync(chatId, owner, cancellationToken) is null)
            return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Failed, ErrorCode = ChatErrorCodes.InvalidConversation };
        // A reset is refused while a run is active, and then the lease must also be free, so the
        // two busy cases give different codes.
        if (queue.IsActive(chatId))
            return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Failed, ErrorCode = ChatErrorCodes.ChatBusy };

        var leaseId = await store.TryAcquireAsync(chatId, owner, cancellationToken: cancellationToken);
        if (leaseId is null)
            return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Failed, ErrorCode = ChatErrorCodes.ConversationBusy };

        try
        {
            // Items are cleared and activity recorded under the lease; the lease is released in
            // finally even if either call throws.
            await store.ClearItemsAsync(chatId, owner, leaseId.Value, cancellationToken);
            await store.RecordActivityAsync(chatId, owner, leaseId.Value, cancellationToken);
        }
        finally
        {
            await store.ReleaseAsync(chatId, leaseId.Value, CancellationToken.None);
        }

        // Run state kept by the queue for this chat is dropped only after the stored items are
        // cleared.
        queue.Remove(chatId);
        return new ChatCancelResponse { Status = ChatConstants.ExecutionStatuses.Completed };
    }

    public async Task<ChatStreamSession> SubscribeToStreamAsync(Guid chatId, CancellationToken cancellationToken = default)
    {
        var (owner, _) = await GetOwnerAsync(cancellationToken);
        // A missing owner and a foreign or unknown conversation both give an empty session with no
        // error code.
        if (owner is null || await store.GetAsync(chatId, owner, cancellationToken) is null)
            return new ChatStreamSession();

        // Subscribe returns null on refusal; the out flag tells whether the refusal was the
        // subscriber limit.
        var subscription = queue.Subscribe(chatId, out var subscriberLimitReached);
        if (subscription is null)
            return new ChatStreamSession { SubscriberLimitReached = subscriberLimitReached };

        return new ChatStreamSession
        {
            Events = queue.StreamAsync(subscription, cancellationToken),
            Subscription = subscription
        };
    }

    /// <summary>
    /// Falls back from the request user to the EPiServer current principal, and finally to an empty
    /// principal, which has no id or name and so makes GetOwnerAsync fail with
    /// ChatUserIdentityRequired.
    /// </summary>
    private ClaimsPrincipal CurrentPrincipal =>
        httpContextAccessor.HttpContext?.User ?? EPiServer.Security.PrincipalInfo.CurrentPrincipal as ClaimsPrincipal ?? new ClaimsPrincipal();

    /// <summary>
    /// The owner is the signed-in user on the site of the current request.
    /// </summary>
    private async Task<(ConversationOwner? Owner, string? ErrorCode)> GetOwnerAsync(CancellationToken cancellationToken)
    {
        var principal = CurrentPrincipal;
        // The username is used as the owner id when the principal carries no user id claim.
        var userId = PrincipalHelpers.GetUserId(principal);
        if (string.IsNullOrWhiteSpace(userId))
            userId = PrincipalHelpers.GetUsername(principal);
        if (string.IsNullOrWhiteSpace(userId))
            return (null, ChatErrorCodes.ChatUserIdentityRequired);

        // The site comes from the current request context, not from any id sent by the client.
        var site = await applicationResolver.GetByContextAsync(cancellationToken);
        if (site is null)
            return (null, ChatErrorCodes.SiteUnavailable);

        return (new ConversationOwner(userId, site.Id), null);
    }

    /// <summary>
    /// Shared failure shape for send and compaction; ChatId may be null when no conversation was
    /// identified.
    /// </summary>
    private static ChatSendResponse Failed(Guid? chatId, string errorCode) => new()
    {
        ChatId = chatId,
        Status = ChatConstants.ExecutionStatuses.Failed,
        ErrorCode = errorCode
    };
}
