/*
 * Adapts the synchronous scheduled-job contract to async work. Execute makes a new cancellation
 * source for each run, stores it so Stop can cancel that run, and blocks until ExecuteAsync
 * finishes. Subclasses implement only ExecuteAsync and should observe the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Logging;
using EPiServer.Scheduler;

namespace Dorvatix.CMS.AiAssistant.Infrastructure;

public abstract class AsyncScheduledJobBase : ScheduledJobBase
{
    private CancellationTokenSource _cancellationTokenSource = new();

    protected AsyncScheduledJobBase()
    {
        // Marks the job stoppable so the scheduler can call Stop.
        IsStoppable = true;
    }

    public override void Stop()
    {
        try
        {
            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                // Cancel on an already disposed source throws, and that exception is logged here
                // instead of propagating.
                _cancellationTokenSource.Cancel();
            }
        }
        catch (Exception ex)
        {
            Logger.Log(Level.Error, "Exception thrown while stopping AsyncScheduledJobBase", ex);
        }
    }

    public sealed override string Execute()
    {
        try
        {
            using CancellationTokenSource cancellationTokenSource = _cancellationTokenSource = new CancellationTokenSource();

            // Runs on the default pool scheduler so that blocking does not wait on a captured
            // context. Unwrap flattens the nested task, and GetResult rethrows the original
            // exception instead of an AggregateException.
            return new TaskFactory(cancellationTokenSource.Token, TaskCreationOptions.None, TaskContinuationOptions.None, TaskScheduler.Default)
                .StartNew(async () => { return await ExecuteAsync(_cancellationTokenSource.Token); })
                .Unwrap().GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            // Cancels any still-running work before logging and rethrowing.
            Stop();
            Logger.Log(Level.Error, "Exception thrown while executing AsyncScheduledJobBase", ex);

            throw;
        }
    }

    public abstract Task<string> ExecuteAsync(CancellationToken cancellationToken = default);

    protected virtual ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(AsyncScheduledJobBase)));
    protected ILogger _logger;
}
