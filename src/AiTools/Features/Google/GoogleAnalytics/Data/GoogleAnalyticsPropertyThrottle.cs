/*
 * Caps how many Analytics Data API calls run at once for each property, using one semaphore per
 * property string, and wraps each gated call in the concurrent-request retry.
 */
using System.Collections.Concurrent;
using Dorvatix.CMS.AiAssistant.Exceptions;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google.GoogleAnalytics.Data;

internal static class GoogleAnalyticsPropertyThrottle
{
    /// <summary>
    /// Conservative outbound cap per GA property. Google Data API rejects a request that would push a
    /// property past its <c>concurrentRequests</c> quota.
    /// </summary>
    private const int MaxConcurrentRequestsPerProperty = 6;

    /// <summary>
    /// Process-wide and never pruned, so one semaphore per distinct property string lives for the
    /// process lifetime; under a race GetOrAdd may build an extra semaphore but stores only one.
    /// </summary>
    private static readonly ConcurrentDictionary<string, SemaphoreSlim> Gates =
        new(StringComparer.Ordinal);

    internal static Task<T> RunAsync<T>(
        string property,
        Func<CancellationToken, Task<T>> call,
        CancellationToken cancellationToken)
    {
        // Retry is the outermost layer so the semaphore is released between attempts — otherwise a
        // retry would keep holding its slot through sleep, removing the queue's ability to newly slot-in
        // requests whilst backing off.
        return GoogleAnalyticsConcurrentRequestRetry.ExecuteAsync(
            token => RunWithGateAsync(property, () => call(token), token),
            cancellationToken);
    }

    private static async Task<T> RunWithGateAsync<T>(
        string property,
        Func<Task<T>> call,
        CancellationToken cancellationToken)
    {
        var gate = Gates.GetOrAdd(property, _ => new SemaphoreSlim(MaxConcurrentRequestsPerProperty));
        // The wait sits before the try, so a cancelled wait throws without releasing a slot it
        // never took.
        await gate.WaitAsync(cancellationToken);
        try
        {
            return await call();
        }
        finally
        {
            gate.Release();
        }
    }
}
