/*
 * Exercises the chat end to end and in parts. StartChat boots the editor site with chat on and
 * routes every model lookup to ScriptedModel, and SendAsync queues a message and takes the work
 * item back off ChatExecutionQueue. The tests then act as the worker: they start the item, run
 * ChatMessageProcessor, cancel, reset and stream by hand. Other tests build the queue,
 * conversation store, cleanup worker and ChatToolExecutor directly with their own options and
 * clocks. The argument parsing of the search console and page content tools is checked through
 * their static methods.
 */
using System.Security.Claims;
using System.Text.Json;
using Dorvatix.CMS.AiAssistant.Chat;
using Dorvatix.CMS.AiAssistant.Chat.Tool;
using Dorvatix.CMS.AiAssistant.Chat.Tool.Gsc;
using Dorvatix.CMS.AiAssistant.Chat.Tool.PageContent;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.ServiceConnectors;
using Dorvatix.CMS.AiAssistant.Settings;
using Dorvatix.CMS.AiAssistant.Tests.Editor;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.Tests.Chat;

/// <summary>
/// Joining the EditorSite collection makes xUnit run these tests serially with the other tests in
/// that collection, which matters because StartChat sets a process-wide environment variable and
/// starts the site.
/// </summary>
[Collection(nameof(EditorSite))]
public class ChatTests
{
    /// <summary>
    /// The add-on as a site starts it, with chat on and a scripted model: it first calls the tool
    /// the test names, then answers with the tool's output.
    /// </summary>
    private static (IServiceProvider Services, ScriptedModel Model) StartChat(string toolName = "get_current_page_identity", Action<DorvatixOptions>? configure = null)
    {
        // One model instance serves both the resolver and the caller, so whatever the processor
        // sends it can be read by the test through ToolOutputs and Answer.
        var model = new ScriptedModel(toolName);
        // The SQL-backed tools are built with the chat (nothing here reaches SQL Server).
        Environment.SetEnvironmentVariable("ConnectionStrings__EPiServerDB", "Server=127.0.0.1,1433;Database=ExampleCms;User Id=example;Password=example;TrustServerCertificate=True");
        // The second callback adds a scoped IAiServiceConnectorResolver that always returns the
        // scripted model.
        var services = EditorSite.Start(options =>
        {
            options.Chat.Enabled = true;
            // The test's configure runs after chat is switched on, so it can override any option,
            // including Chat.Enabled.
            configure?.Invoke(options);
        }, collection => collection.AddScoped<IAiServiceConnectorResolver>(_ => new ModelResolver(model)));
        return (services, model);
    }

    /// <summary>
    /// contentId defaults to "5" with language en. Passing null sends no page context, and null!
    /// only silences the nullable warning.
    /// </summary>
    private static async Task<ChatWorkItem> SendAsync(IServiceProvider services, string message, string? contentId = "5")
    {
        var response = await services.GetRequiredService<IChatService>().SendAsync(new ChatSendRequest
        {
            Message = message,
            PageContext = contentId is null ? null! : new ChatPageContextRequest { ContentId = contentId, Language = "en" }
        });
        // Sending only queues the turn, so the work item is read back from the queue rather than
        // taken from the response.
        Assert.Equal("queued", response.Status);
        var queue = services.GetRequiredService<ChatExecutionQueue>();
        // The loop returns the first item the queue yields. The throw is reached only if reading
        // ends without any item.
        await foreach (var item in queue.ReadAllAsync(CancellationToken.None))
            return item;
        throw new InvalidOperationException();
    }

    [Fact]
    public async Task A_message_about_the_page_runs_the_page_tool_and_the_streamed_answer_is_stored()
    {
        var (services, model) = StartChat();
        var item = await SendAsync(services, "Which page is this?");
        var queue = services.GetRequiredService<ChatExecutionQueue>();
        // The test plays the worker: TryStart claims the item, and the subscription is opened
        // before the run so the stream below has the events to read.
        Assert.True(queue.TryStart(item, out _));
        using var subscription = queue.Subscribe(item.ChatId, out _);

        // RunAsync is handed the model directly, unlike ProcessAsync in the licence test, which
        // lets this turn complete. MarkCompleted then ends the stream so StreamAsync terminates.
        await services.GetRequiredService<ChatMessageProcessor>().RunAsync(item, new ConversationOwner(item.Owner, item.SiteId), model, CancellationToken.None);
        queue.MarkCompleted(item.ChatId, item.LeaseId);

        var events = new List<ChatStreamEvent>();
        await foreach (var streamEvent in queue.StreamAsync(subscription!, CancellationToken.None))
            events.Add(streamEvent);
        // The page identity tool ran exactly once, and its JSON output is expected to carry the
        // name Observability.
        Assert.Contains("\"name\":\"Observability\"", model.ToolOutputs.Single());
        // Joined together, the deltas must rebuild the whole answer that ScriptedModel streams
        // word by word.
        Assert.Equal(model.Answer, string.Concat(events.Where(e => e.Type == "delta").Select(e => e.Text)));
        Assert.Equal("completed", events[^1].Type);

        var conversation = await services.GetRequiredService<IChatService>().GetConversationAsync(item.ChatId);
        // Exactly two messages are stored, the user's and the assistant's. Tool calls and their
        // outputs are not among the conversation's messages.
        Assert.Equal(["user", "assistant"], conversation.Messages.Select(message => message.Role));
        Assert.Equal(model.Answer, conversation.Messages[1].Text);
    }

    [Fact]
    public async Task The_licence_refusal_fails_the_turn_with_license_required()
    {
        var (services, _) = StartChat();
        var item = await SendAsync(services, "Which page is this?");

        // ProcessAsync picks the model itself and in this host refuses for the licence. The
        // failure is recorded on the queue snapshot and also as the error code of the last
        // conversation message.
        await services.GetRequiredService<ChatMessageProcessor>().ProcessAsync(item, CancellationToken.None);

        var snapshot = services.GetRequiredService<ChatExecutionQueue>().GetSnapshot(item.ChatId)!;
        Assert.Equal(("failed", "license_required"), (snapshot.Status, snapshot.ErrorCode));
        var conversation = await services.GetRequiredService<IChatService>().GetConversationAsync(item.ChatId);
        Assert.Equal("license_required", conversation.Messages.Last().ErrorCode);
    }

    [Fact]
    public async Task Cancel_ends_a_queued_turn_and_reset_clears_the_conversation()
    {
        var (services, _) = StartChat();
        var chat = services.GetRequiredService<IChatService>();
        var item = await SendAsync(services, "Which page is this?");

        // Cancelling the queued turn by its lease frees the chat, so a new send is queued again.
        // While that one is pending, a reset is refused with chat_busy.
        var cancelled = await chat.CancelAsync(new ChatCancelRequest { ChatId = item.ChatId, ExecutionId = item.LeaseId });
        Assert.Equal("cancelled", cancelled.Status);
        Assert.Equal("queued", (await chat.SendAsync(new ChatSendRequest { ChatId = item.ChatId, Message = "Again" })).Status);
        Assert.Equal("chat_busy", (await chat.ResetConversationAsync(item.ChatId)).ErrorCode);

        // The second send's item is taken from the queue and cancelled as well. After that the
        // reset completes and leaves no messages.
        var second = await services.GetRequiredService<ChatExecutionQueue>().ReadAllAsync(CancellationToken.None).FirstAsync();
        await chat.CancelAsync(new ChatCancelRequest { ChatId = second.ChatId, ExecutionId = second.LeaseId });
        Assert.Equal("completed", (await chat.ResetConversationAsync(item.ChatId)).Status);
        Assert.Empty((await chat.GetConversationAsync(item.ChatId)).Messages);
    }

    [Theory]
    [InlineData("", null, "request_failed")]
    [InlineData("Hello", "999", "page_outside_site")]
    public async Task A_message_the_chat_cannot_take_gets_its_error(string message, string? contentId, string errorCode)
    {
        // Both rows fail at once instead of returning queued: an empty message gives
        // request_failed and content 999 gives page_outside_site.
        var (services, _) = StartChat();
        var response = await services.GetRequiredService<IChatService>().SendAsync(new ChatSendRequest
        {
            Message = message,
            PageContext = contentId is null ? null! : new ChatPageContextRequest { ContentId = contentId, Language = "en" }
        });
        Assert.Equal(("failed", errorCode), (response.Status, response.ErrorCode));
    }

    [Fact]
    public async Task The_cleanup_worker_purges_conversations_a_day_after_their_last_use()
    {
        // The store's clock lambda captures now, so reassigning it later moves the store's time
        // forward.
        var now = DateTimeOffset.UtcNow;
        var store = new InMemoryConversationStore(new ChatOptions(), () => now);
        var owner = new ConversationOwner("editor", Guid.NewGuid());
        var conversation = await store.GetOrCreateAsync(owner);
        var worker = new ChatCleanupWorker(new ChatExecutionQueue(), null!);

        // Just created, the conversation survives a purge. Twenty-five hours later it is past one
        // day, and exactly one conversation is removed.
        Assert.Equal(0, await worker.PurgeExpiredAsync(store, CancellationToken.None));
        now = now.AddHours(25);
        Assert.Equal(1, await worker.PurgeExpiredAsync(store, CancellationToken.None));
        Assert.Null(await store.GetAsync(conversation.Id, owner));
    }

    [Fact]
    public async Task The_queue_refuses_a_second_turn_on_a_busy_chat_and_streams_the_running_one()
    {
        // The queue gets its own options and clock. A limit of 5 active executions per user keeps
        // the per-user cap out of the busy check.
        var queue = new ChatExecutionQueue(new ChatOptions { MaximumActiveExecutionsPerUser = 5 }, () => DateTimeOffset.UtcNow);
        var chatId = Guid.NewGuid();
        var item = new ChatWorkItem(chatId, Guid.NewGuid(), "editor", Guid.NewGuid(), "Hi", null, null);
        // TryReserve returns null on success and an error code on refusal. A second reservation
        // for the same chat under another lease gets chat_busy.
        Assert.Null(queue.TryReserve(item));
        Assert.Equal("chat_busy", queue.TryReserve(item with { LeaseId = Guid.NewGuid() }));
        // The input is marked ready before CommitReservation, and the committed item is then the
        // very instance the queue hands to a reader.
        item.InputReady.SetResult(true);
        Assert.True(queue.CommitReservation(item));
        Assert.Same(item, await queue.ReadAllAsync(CancellationToken.None).FirstAsync());
        Assert.True(queue.TryStart(item, out _));

        // Streaming by chat id first yields a snapshot of the running turn, then the delta
        // appended later, then completed.
        var events = queue.StreamAsync(chatId, CancellationToken.None).GetAsyncEnumerator();
        Assert.True(await events.MoveNextAsync());
        queue.AppendTextDelta(chatId, item.LeaseId, "Hello");
        queue.MarkCompleted(chatId, item.LeaseId);
        // Each event's text is appended to its type, so the assertion also checks the delta's
        // payload.
        var types = new List<string> { events.Current.Type };
        while (await events.MoveNextAsync())
            types.Add(events.Current.Type + events.Current.Text);
        Assert.Equal(["snapshot", "deltaHello", "completed"], types);
    }

    [Fact]
    public async Task Stopping_the_queue_ends_every_worker_waiting_on_it()
    {
        // Two readers wait on an empty queue. StopAcceptingAndDrain returns the items still
        // queued, none here, and must end both reads; the five-second WaitAsync turns a reader
        // left waiting into a timeout failure.
        var queue = new ChatExecutionQueue();
        var workers = new[] { queue.ReadAllAsync(CancellationToken.None).ToListAsync().AsTask(), queue.ReadAllAsync(CancellationToken.None).ToListAsync().AsTask() };

        Assert.Empty(queue.StopAcceptingAndDrain());
        var read = await Task.WhenAll(workers).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.All(read, Assert.Empty);
    }

    [Theory]
    [InlineData(null, null, "", true)]
    [InlineData("WebAdmins", null, "WebEditors", false)]
    [InlineData("WebAdmins, WebEditors", null, "WebEditors", true)]
    [InlineData(null, "WebAdmins", "WebEditors", false)]
    [InlineData("WebEditors", "WebAdmins", "WebEditors", true)]
    public void Tool_access_follows_the_tool_roles_then_the_group_roles(string? toolRoles, string? groupRoles, string userRole, bool allowed)
    {
        // A tool role set for the tool's name decides on its own: a WebEditors user is refused by
        // WebAdmins, and a matching tool role wins over a group role that would refuse. With no
        // tool role the page group role applies, and with neither any user passes, even one with
        // an empty role. Roles are listed comma-separated.
        var options = new DorvatixOptions();
        if (toolRoles is not null) options.AiAssistantOptions.ChatToolAccessRoles["echo"] = toolRoles;
        if (groupRoles is not null) options.AiAssistantOptions.ChatToolGroupAccessRoles["page"] = groupRoles;
        var principal = new ClaimsPrincipal(new ClaimsIdentity([new Claim(ClaimTypes.Role, userRole)], "Test"));

        Assert.Equal(allowed, new ChatToolExecutor([new EchoTool()], options).HasAccess(new EchoTool(), principal));
    }

    [Theory]
    [InlineData("echo", "{\"text\":\"hi\"}", "hi")]
    [InlineData("missing", "{}", "unknown_tool")]
    [InlineData("echo", "[1]", "invalid_arguments")]
    [InlineData("echo", "{\"text\":\"long\"}", "[Truncated by the CMS")]
    public async Task The_executor_checks_the_call_before_the_tool_runs(string name, string arguments, string expected)
    {
        var options = new DorvatixOptions();
        // With a limit of 1000, the echo tool's 5000-character output is cut and marked. Every
        // row's result, error text included, must stay under 1400 characters.
        options.Chat.MaximumToolOutputLength = 1000;
        var call = new AiChatToolCall { CallId = "c1", Name = name, Arguments = JsonDocument.Parse(arguments).RootElement };
        // The context has no page and empty data, and the call runs in Restricted mode. The array
        // row expects invalid_arguments, so the call is rejected before EchoTool reads a text
        // property.
        var context = new ChatToolExecutionContext(Guid.NewGuid(), new ClaimsPrincipal(), null, ChatToolExecutionContextData.Empty);

        var output = await new ChatToolExecutor([new EchoTool()], options).ExecuteAsync(context, call, ChatMode.Restricted, CancellationToken.None);

        Assert.Contains(expected, output);
        Assert.True(output.Length < 1400);
    }

    [Theory]
    [InlineData("{\"dimension\":\"page\",\"period\":\"last_28_days\"}", null)]
    [InlineData("{\"dimension\":\"visits\",\"period\":\"last_28_days\"}", "invalid_arguments")]
    [InlineData("{\"dimension\":\"page\",\"period\":\"last_28_days\",\"extra\":1}", "invalid_arguments")]
    [InlineData("{\"dimension\":\"page\",\"period\":\"custom\",\"granularity\":\"daily\",\"start_date\":\"2026-10-01\",\"end_date\":\"2026-11-30\"}", "daily_range_must_be_between_1_and_56_days")]
    [InlineData("{\"dimension\":\"page\",\"period\":\"custom\",\"granularity\":\"weekly\",\"start_date\":\"2026-11-03\",\"end_date\":\"2026-11-16\"}", "weekly_range_out_of_bounds")]
    [InlineData("{\"dimension\":\"query\",\"period\":\"custom\",\"granularity\":\"monthly\",\"start_date\":\"2026-06-01\",\"end_date\":\"2026-09-30\"}", null)]
    [InlineData("{\"dimension\":\"page\",\"period\":\"last_28_days\",\"compare_to_previous\":true}", null)]
    [InlineData("{\"dimension\":\"page\",\"period\":\"custom\",\"granularity\":\"daily\",\"start_date\":\"2026-11-01\",\"end_date\":\"2026-11-28\",\"compare_to_previous\":true}", "comparison_exceeds_daily_retention")]
    public void Gsc_arguments_become_a_whole_bucket_range_or_an_error(string arguments, string? error)
    {
        // A fixed today makes the custom ranges deterministic. A parse failure, such as an unknown
        // dimension or an extra property, becomes invalid_arguments; otherwise TryResolveRange
        // returns null for a usable range or an error code. For example, a daily range of 61 days
        // exceeds 56, a four-month monthly range resolves, and a 28-day daily range with
        // comparison exceeds daily retention.
        var today = new DateTime(2026, 12, 18);
        var result = GscChatQueryService.TryParse(JsonDocument.Parse(arguments).RootElement, out var query)
            ? GscChatQueryService.TryResolveRange(query, today, out _)
            : "invalid_arguments";
        Assert.Equal(error, result);
    }

    [Theory]
    [InlineData("{\"content_id\":null,\"language\":null}", "5", "5|en|False")]
    [InlineData("{\"content_id\":\"7\",\"language\":\"sv\",\"get_last_preview\":true}", null, "7|sv|True")]
    [InlineData("{\"content_id\":null,\"language\":null}", null, "page_context_required")]
    [InlineData("{\"content_id\":\"7\",\"language\":\"sv\",\"get_last_public\":true,\"get_last_preview\":true}", "5", "invalid_arguments")]
    [InlineData("{\"content_id\":\"7\",\"language\":1}", "5", "invalid_arguments")]
    public void Page_content_arguments_default_to_the_attached_page(string arguments, string? attached, string expected)
    {
        // Null content_id and language fall back to the attached 5 and en. An explicit 7 and sv
        // with get_last_preview gives preview True. Nulls with no attached page give
        // page_context_required, and asking for both last public and last preview, or a non-string
        // language, is invalid_arguments.
        var context = new ChatToolExecutionContext(Guid.NewGuid(), new ClaimsPrincipal(),
            attached is null ? null : new ChatPageContextRequest { ContentId = attached, Language = "en" }, ChatToolExecutionContextData.Empty);
        var result = PageContentChatService.TryReadArguments(context, JsonDocument.Parse(arguments).RootElement, out var contentId, out var language, out var preview, out var error)
            ? $"{contentId}|{language}|{preview}"
            : error;
        Assert.Equal(expected, result);
    }

    private sealed class EchoTool : IChatTool
    {
        public AiChatToolDefinition Definition => new() { Name = "echo" };
        /// <summary>
        /// The access test keys its group roles by "page", so it depends on this group matching
        /// that key.
        /// </summary>
        public string ChatToolGroup => ChatToolGroups.Page;
        public ChatToolScope Scope => ChatToolScopes.CurrentPageIdentity;

        public Task<string> ExecuteAsync(ChatToolExecutionContext context, AiChatToolCall call, CancellationToken cancellationToken)
        {
            // Only the text long produces the 5000-character output used by the truncation row.
            var text = call.Arguments.GetProperty("text").GetString()!;
            return Task.FromResult(text == "long" ? new string('x', 5000) : text);
        }
    }

    /// <summary>A model that calls one tool and then answers with what the tool returned.</summary>
    private sealed class ScriptedModel(string toolName) : IAiChatStreamingConnector, IAiServiceConnector
    {
        public List<string> ToolOutputs { get; } = [];
        /// <summary>
        /// The answer is built from the last tool output, so the streamed and stored text shows
        /// what the tool returned.
        /// </summary>
        public string Answer => "The page: " + ToolOutputs.LastOrDefault();
        public int MaxOutputTokens => 1000;
        public string DisplayName => "Scripted";
        public bool IsConfigured => true;

        /// <summary>
        /// A fixed estimate keeps any budget check in the processor from depending on the request.
        /// </summary>
        public AiChatInputEstimate EstimateInputTokens(AiChatRequest request, AiChatUsageBaseline baseline) => new(10, 10, "scripted", "scripted");

        public Task<AiChatResponse> CompleteChatAsync(AiChatRequest request, CancellationToken cancellationToken = default)
        {
            // Whether the request carries function_call_output items decides the step. With none,
            // it checks that the tool is offered and calls it with empty arguments; otherwise it
            // records the outputs and answers, reporting 5 input and 5 output tokens.
            var outputs = request.Items.Where(item => item.Type == "function_call_output").Select(item => item.Output!).ToList();
            if (outputs.Count == 0)
            {
                Assert.Contains(request.Tools, tool => tool.Name == toolName);
                return Task.FromResult(new AiChatResponse { ToolCalls = [new AiChatToolCall { CallId = "call-1", Name = toolName, Arguments = JsonDocument.Parse("{}").RootElement }] });
            }

            ToolOutputs.AddRange(outputs);
            return Task.FromResult(new AiChatResponse { Text = Answer, Usage = new AiChatUsage { InputTokens = 5, OutputTokens = 5, TotalTokens = 10 } });
        }

        public async IAsyncEnumerable<AiChatStreamUpdate> StreamChatAsync(AiChatRequest request, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var response = await CompleteChatAsync(request, cancellationToken);
            // The text is split on spaces, and words after the first get a leading space, so the
            // deltas join back to the full answer.
            foreach (var word in response.Text.Split(' '))
                yield return new AiChatStreamUpdate { TextDelta = word == response.Text.Split(' ')[0] ? word : " " + word };
            // The completed response closes the stream after the last delta.
            yield return new AiChatStreamUpdate { CompletedResponse = response };
        }

        /// <summary>
        /// The chat tests never request text suggestions, so both methods throw.
        /// </summary>
        public Task<SuggestTextResponse> SuggestTextAsync(PromptContext promptContext, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<bool> SuggestTextAsStreamAsync(HttpResponse httpResponse, PromptContext promptContext, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private sealed class ModelResolver(IAiServiceConnector connector) : IAiServiceConnectorResolver
    {
        /// <summary>
        /// Every resolve path returns the same connector, whatever setting is passed.
        /// </summary>
        public Task<IAiServiceConnector> ResolveAsync() => Task.FromResult(connector);
        public IAiServiceConnector Resolve() => connector;
        public IAiServiceConnector GetServiceConnector(AiServiceConnectorSetting aiAssistantSetting) => connector;
    }
}
