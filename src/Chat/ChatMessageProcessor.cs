/*
 * Runs one queued chat work item to its end. It starts the run on ChatExecutionQueue, checks the
 * licence, resolves the chat connector and then runs the turn: the model is called with the
 * conversation, the system instructions (ChatScopePolicyBuilder) and the available tools; each
 * tool call the model makes is run by IChatToolExecutor and its result handed back, until the model
 * answers in text or the turn's budget of model and tool calls is spent. The answer is streamed to
 * subscribers through ChatAnswerStream and stored with the conversation. A manual compaction run,
 * or a conversation grown past the compaction threshold, folds older items into a summary. Every
 * end (completed, failed, cancelled) is marked on the queue, and the conversation lease taken by
 * ChatService is released.
 */
using System.Globalization;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Licenses;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.Licensing;
using EPiServer.Logging;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatMessageProcessor(
    DorvatixOptions options,
    IConversationStore store,
    ChatExecutionQueue queue,
    IAiServiceConnectorResolver connectorResolver,
    LicenseValidator licenseValidator,
    IChatToolExecutor toolExecutor,
    IChatSiteInfoProvider siteInfoProvider)
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(ChatMessageProcessor));

    private ChatOptions Chat => options.Chat;

    public async Task ProcessAsync(ChatWorkItem item, CancellationToken stoppingToken)
    {
        var owner = new ConversationOwner(item.Owner, item.SiteId);
        if (!queue.TryStart(item, out var runToken))
        {
            await store.ReleaseAsync(item.ChatId, item.LeaseId, CancellationToken.None);
            return;
        }

        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(Chat.OperationTimeoutMinutes));
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(runToken, stoppingToken, timeout.Token);
        try
        {
            // As for text suggestions: the user licence first, then the connector, whose kind the
            // bring-your-own-AI check needs.
            IAiServiceConnector? connector = null;
            try
            {
                await licenseValidator.EnsureAuthorizedUsersFeatureAsync(PrincipalHelpers.GetEmailOrUsername(item.Principal));
                connector = await connectorResolver.ResolveAsync();
                if (connector is not null)
                    await licenseValidator.EnsureBringYourOwnAiFeatureAsync(connector);
            }
            catch (LicenseException exception)
            {
                Logger.Warning($"AI chat refused by the licence: {exception.Message}");
                await FailAsync(item, owner, ChatErrorCodes.LicenseRequired);
                return;
            }

            if (connector is not IAiChatStatelessConnector chatConnector)
            {
                await FailAsync(item, owner, connector is null ? ChatErrorCodes.NotConfigured : ChatErrorCodes.UnsupportedConnector);
                return;
            }

            await RunAsync(item, owner, chatConnector, linked.Token);
            queue.MarkCompleted(item.ChatId, item.LeaseId);
        }
        catch (OperationCanceledException) when (linked.IsCancellationRequested)
        {
            if (runToken.IsCancellationRequested)
                queue.MarkCancelled(item.ChatId, item.LeaseId);
            else
                await FailAsync(item, owner, stoppingToken.IsCancellationRequested ? ChatErrorCodes.ProcessingInterrupted : ChatErrorCodes.RequestTimeout);
        }
        catch (AiChatProviderException exception)
        {
            queue.RecordAiCall(item.ChatId, item.LeaseId, exception.Usage, exception.RateLimit, exception.RateLimitObservedAt);
            await FailAsync(item, owner, exception.ErrorCode);
        }
        catch (ConversationStorageLimitException)
        {
            await FailAsync(item, owner, ChatErrorCodes.ConversationStorageLimit);
        }
        catch (Exception exception)
        {
            Logger.Error("AI chat run failed.", exception);
            await FailAsync(item, owner, ChatErrorCodes.RequestFailed);
        }
        finally
        {
            await store.ReleaseAsync(item.ChatId, item.LeaseId, CancellationToken.None);
        }
    }

    /// <summary>
    /// The turn itself, behind the licence check: compaction work, or the model/tool loop of one
    /// user message.
    /// </summary>
    internal async Task RunAsync(ChatWorkItem item, ConversationOwner owner, IAiChatStatelessConnector connector, CancellationToken cancellationToken)
    {
        if (connector is IAiModelProfileConnector profileConnector)
            await profileConnector.PrepareModelProfileAsync(cancellationToken);

        var answer = new ChatAnswerStream(queue, item.ChatId, item.LeaseId);
        var items = (await store.GetItemsAsync(item.ChatId, owner, cancellationToken)).ToList();
        if (item.Kind == ChatWorkKind.ManualCompaction)
        {
            await CompactAsync(item, owner, connector, items, answer, force: true, cancellationToken);
            return;
        }

        var mode = Chat.Mode;
        var context = new ChatToolExecutionContext(item.ToolSiteId, item.Principal, item.PageContext, item.ToolContextData);
        var siteInfo = await siteInfoProvider.GetSectionAsync(context, cancellationToken);
        var instructions = ChatScopePolicyBuilder.Build(mode, toolExecutor.GetAvailableScopes(mode), siteInfo, ChatLimitsSection.Format(Chat));
        var tools = toolExecutor.GetAvailableTools(mode);
        var toolCalls = 0;
        var compactionCalls = 0;
        string? repairInstructions = null;

        for (var modelCalls = 1; modelCalls <= Chat.MaximumAiCalls; modelCalls++)
        {
            if (ConversationCompactor.HasCompactionBudget(compactionCalls, Chat.MaximumCompactionCalls)
                && await CompactAsync(item, owner, connector, items, answer, force: false, cancellationToken))
            {
                compactionCalls++;
                items = (await store.GetItemsAsync(item.ChatId, owner, cancellationToken)).ToList();
            }

            var offerTools = repairInstructions is null && !ChatTurnBudget.NoToolCallFits(Chat, modelCalls, toolCalls, 1);
            var request = new AiChatRequest
            {
                RequestId = Guid.NewGuid().ToString("N"),
                ChatUserId = item.Owner,
                Instructions = instructions,
                RepairInstructions = repairInstructions,
                Items = ChatTurnBudget.AddTo(ConversationCompactor.BuildContextItems(items), Chat, modelCalls, toolCalls),
                Tools = offerTools ? tools : []
            };

            var response = await CallModelAsync(item, connector, request, answer, cancellationToken);
            var responseItems = response.ContinuationItems
                .Where(continuation => continuation.Type is not "message" and not "function_call")
                .ToList();

            if (response.ToolCalls.Count > 0 && offerTools)
            {
                answer.Discard();
                var calls = response.ToolCalls.Select(call => new AiChatConversationItem
                {
                    Id = Guid.NewGuid().ToString("N"),
                    Type = "function_call",
                    Role = "assistant",
                    CallId = call.CallId,
                    Name = call.Name,
                    Arguments = call.Arguments.ValueKind == System.Text.Json.JsonValueKind.Undefined ? "{}" : call.Arguments.GetRawText(),
                    ResponseId = response.ResponseId,
                    Status = "completed"
                }).ToList();
                responseItems.AddRange(calls);
                foreach (var call in response.ToolCalls)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    string output;
                    if (toolCalls >= Chat.MaximumToolCalls)
                    {
                        output = System.Text.Json.JsonSerializer.Serialize(new { status = "error", error = ChatErrorCodes.ExecutionLimit });
                    }
                    else
                    {
                        toolCalls++;
                        output = await toolExecutor.ExecuteAsync(context, call, mode, cancellationToken);
                    }

                    responseItems.Add(new AiChatConversationItem
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        Type = "function_call_output",
                        CallId = call.CallId,
                        Output = output,
                        Status = "completed"
                    });
                }

                await AppendAsync(item, owner, items, responseItems, cancellationToken);
                continue;
            }

            var validationError = ChatOutputValidator.Validate(response.Text, Chat.MaximumAnswerLength);
            if (validationError is not null)
            {
                answer.Discard();
                if (modelCalls < Chat.MaximumAiCalls && repairInstructions is null)
                {
                    repairInstructions = string.Format(CultureInfo.InvariantCulture, ChatConstants.OutputRepairInstructionTemplate, Chat.MaximumAnswerLength);
                    continue;
                }

                throw new AiChatProviderException(validationError == ChatOutputValidationErrors.AnswerEmpty ? ChatErrorCodes.EmptyResponse : ChatErrorCodes.InvalidAiOutput, validationError);
            }

            answer.Complete(response.Text);
            responseItems.Add(new AiChatConversationItem
            {
                Id = Guid.NewGuid().ToString("N"),
                Type = "message",
                Role = "assistant",
                Text = response.Text,
                ResponseId = response.ResponseId,
                Status = "completed"
            });
            await AppendAsync(item, owner, items, responseItems, cancellationToken);
            return;
        }

        throw new AiChatProviderException(ChatErrorCodes.ExecutionLimit);
    }

    /// <summary>
    /// Streams when the connector can and streaming is on, passing text deltas to the answer
    /// stream; otherwise completes in one call.
    /// </summary>
    private async Task<AiChatResponse> CallModelAsync(ChatWorkItem item, IAiChatStatelessConnector connector, AiChatRequest request, ChatAnswerStream answer, CancellationToken cancellationToken)
    {
        queue.BeginAiCall(item.ChatId, item.LeaseId);
        AiChatResponse? response = null;
        if (Chat.StreamingEnabled && connector is IAiChatStreamingConnector streamingConnector)
        {
            await foreach (var update in streamingConnector.StreamChatAsync(request, cancellationToken))
            {
                if (update.RateLimit is not null)
                    queue.ObserveRateLimit(item.ChatId, item.LeaseId, update.RateLimit, update.RateLimitObservedAt);
                answer.Append(update.TextDelta);
                response = update.CompletedResponse ?? response;
            }

            if (response is null)
                throw new AiChatProviderException(ChatErrorCodes.ResponseIncomplete);
        }
        else
        {
            response = await connector.CompleteChatAsync(request, cancellationToken);
        }

        queue.RecordAiCall(item.ChatId, item.LeaseId, response.Usage, response.RateLimit, response.RateLimitObservedAt);
        return response;
    }

    /// <summary>
    /// Folds older items into a context_summary item. Without force it runs only when the
    /// conversation's estimated input passes the compaction threshold. Returns whether a summary
    /// was stored.
    /// </summary>
    private async Task<bool> CompactAsync(ChatWorkItem item, ConversationOwner owner, IAiChatStatelessConnector connector, List<AiChatConversationItem> items, ChatAnswerStream answer, bool force, CancellationToken cancellationToken)
    {
        int maxOutputTokens;
        try
        {
            maxOutputTokens = connector.MaxOutputTokens;
        }
        catch (AiChatProviderException) when (!force)
        {
            return false;
        }

        var budget = Chat.CompactionThreshold - maxOutputTokens - Chat.ContextSafetyMarginTokens;
        if (!ChatInputBudget.IsValid(Chat, maxOutputTokens))
        {
            if (!force)
                return false;
            budget = Chat.CompactionThreshold;
        }

        int Estimate(IReadOnlyList<AiChatConversationItem> candidate) =>
            connector.EstimateInputTokens(new AiChatRequest { Items = candidate }, null).InputTokens;

        if (!force && Estimate(ConversationCompactor.BuildContextItems(items)) <= budget)
            return false;

        var plan = ConversationCompactor.CreatePlan(items, budget, Estimate);
        if (plan is null)
            return false;

        var response = await CallModelAsync(item, connector, new AiChatRequest
        {
            RequestId = Guid.NewGuid().ToString("N"),
            ChatUserId = item.Owner,
            Instructions = ConversationCompactor.GetSummaryInstructions(),
            Items = [new AiChatConversationItem { Id = Guid.NewGuid().ToString("N"), Type = "message", Role = "user", Text = plan.SummaryInput }]
        }, new ChatAnswerStream(queue, item.ChatId, Guid.Empty), cancellationToken);
        if (string.IsNullOrWhiteSpace(response.Text))
            throw new AiChatProviderException(ChatErrorCodes.EmptyResponse);

        await store.AppendItemsAsync(item.ChatId, owner, item.LeaseId, [new AiChatConversationItem
        {
            Id = Guid.NewGuid().ToString("N"),
            Type = "context_summary",
            CallId = plan.CompactedThroughItemId,
            Text = response.Text,
            Status = "completed"
        }], cancellationToken);
        answer.MarkContextCompacted();
        return true;
    }

    private async Task AppendAsync(ChatWorkItem item, ConversationOwner owner, List<AiChatConversationItem> items, List<AiChatConversationItem> newItems, CancellationToken cancellationToken)
    {
        await store.AppendItemsAsync(item.ChatId, owner, item.LeaseId, newItems, cancellationToken);
        await store.RecordActivityAsync(item.ChatId, owner, item.LeaseId, cancellationToken);
        items.AddRange(newItems);
    }

    /// <summary>
    /// Marks the run failed and leaves a failed assistant entry in the conversation, so the chat
    /// history shows the error.
    /// </summary>
    private async Task FailAsync(ChatWorkItem item, ConversationOwner owner, string errorCode)
    {
        queue.MarkFailed(item.ChatId, item.LeaseId, errorCode);
        try
        {
            await store.AppendItemsAsync(item.ChatId, owner, item.LeaseId, [new AiChatConversationItem
            {
                Id = Guid.NewGuid().ToString("N"),
                Type = "message",
                Role = "assistant",
                Status = "failed",
                ErrorCode = errorCode
            }], CancellationToken.None);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Logger.Warning($"AI chat could not store the failure of chat {item.ChatId}: {exception.GetType().Name}.");
        }
    }
}
