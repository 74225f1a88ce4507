/*
 * Pairs a stream of chat events with the subscription behind it; disposing the session disposes
 * that subscription.
 */
namespace Dorvatix.CMS.AiAssistant.Chat;

public sealed class ChatStreamSession : IDisposable
{
    public IAsyncEnumerable<ChatStreamEvent> Events { get; init; } = NoEvents();
    public bool SubscriberLimitReached { get; init; }

    internal IDisposable Subscription { get; init; }

    public void Dispose() => Subscription?.Dispose();

    private static async IAsyncEnumerable<ChatStreamEvent> NoEvents()
    {
        // Awaits a finished task only so the iterator is async; it yields nothing.
        await Task.CompletedTask;
        yield break;
    }
}
