/*
 * Runs an async operation and retries it after a randomized wait while the classifier reports a
 * concurrent request limit, giving up to three attempts in total.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;

namespace Dorvatix.CMS.AiAssistant.Exceptions;

// Retries GA4 requests that hit the concurrent request limit; other exceptions are passed on.
internal static class GoogleAnalyticsConcurrentRequestRetry
{
    public static readonly TimeSpan Delay = TimeSpan.FromSeconds(10);

    private const int MaxJitterMilliseconds = 3000;
    private const int MaxRetries = 2;

    public static async Task<T> ExecuteAsync<T>(
        Func<CancellationToken, Task<T>> operation,
        CancellationToken cancellationToken)
    {
        var retryCount = 0;
        while (true)
        {
            try
            {
                // Attempts run with retryCount 0, 1 and 2; the filter stops matching at 2, so the
                // third failure propagates unchanged.
                return await operation(cancellationToken);
            }
            catch (RpcException exception)
                when (retryCount < MaxRetries &&
                      GoogleAnalyticsQuotaErrorClassifier.IsConcurrentRequestLimit(exception))
            {
                // Each wait is 10 s plus 0 to 2999 ms of random jitter to spread out retries;
                // cancellation during the wait throws instead of retrying.
                var jitter = TimeSpan.FromMilliseconds(Random.Shared.Next(0, MaxJitterMilliseconds));
                await Task.Delay(Delay + jitter, cancellationToken);
            }

            retryCount++;
        }
    }
}
