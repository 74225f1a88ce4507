/*
 * Hosted service that runs queued chat work. Chat.WorkerCount workers read ChatExecutionQueue and
 * run each item in its own DI scope through ChatMessageProcessor. A sweep fails runs that waited in
 * the queue longer than Chat.QueueWaitTimeoutMinutes and frees their conversation leases. On stop
 * the queue stops accepting work, and the runs still waiting are failed and their leases freed.
 */
using Dorvatix.CMS.AiAssistant.Configuration;
using EPiServer.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Dorvatix.CMS.AiAssistant.Chat;

internal sealed class ChatBackgroundService(
    ChatExecutionQueue queue,
    IServiceScopeFactory scopeFactory,
    DorvatixOptions options) : BackgroundService
{
    private static readonly ILogger Logger = LogManager.GetLogger(typeof(ChatBackgroundService));
    private static readonly TimeSpan SweepInterval = TimeSpan.FromSeconds(ChatConstants.StreamHeartbeatSeconds);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Leases left by a previous run of the process can no longer be released by anyone.
        using (var scope = scopeFactory.CreateScope())
        {
            await scope.ServiceProvider.GetRequiredService<IConversationStore>().ReleaseAllLeasesAsync(stoppingToken);
        }

        var workers = Enumerable.Range(0, Math.Max(1, options.Chat.WorkerCount))
            .Select(_ => Task.Run(() => WorkAsync(stoppingToken), CancellationToken.None))
            .Append(SweepAsync(stoppingToken));
        await Task.WhenAll(workers);
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await ReleaseLeasesAsync(queue.StopAcceptingAndDrain());
        await base.StopAsync(cancellationToken);
    }

    private async Task WorkAsync(CancellationToken stoppingToken)
    {
        try
        {
            await foreach (var item in queue.ReadAllAsync(stoppingToken))
            {
                try
                {
                    using var scope = scopeFactory.CreateScope();
                    await scope.ServiceProvider.GetRequiredService<ChatMessageProcessor>().ProcessAsync(item, stoppingToken);
                }
                catch (Exception exception) when (exception is not OperationCanceledException)
                {
                    Logger.Error("AI chat worker failed on an item.", exception);
                    queue.MarkFailed(item.ChatId, item.LeaseId, ChatErrorCodes.RequestFailed);
                }
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    private async Task SweepAsync(CancellationToken stoppingToken)
    {
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await Task.Delay(SweepInterval, stoppingToken);
                var expired = queue.ExpireQueuedExecutions(DateTimeOffset.UtcNow, TimeSpan.FromMinutes(options.Chat.QueueWaitTimeoutMinutes));
                await ReleaseLeasesAsync(expired);
            }
        }
        catch (OperationCanceledException) when (stoppingToken.IsCancellationRequested)
        {
        }
    }

    private async Task ReleaseLeasesAsync(IReadOnlyCollection<ChatWorkItem> items)
    {
        if (items.Count == 0)
            return;

        using var scope = scopeFactory.CreateScope();
        var store = scope.ServiceProvider.GetRequiredService<IConversationStore>();
        foreach (var item in items)
            await store.ReleaseAsync(item.ChatId, item.LeaseId, CancellationToken.None);
    }
}
