// Part of the CMS stand-in (EPiServer.*): runs one scheduled job in its own service scope.
using EPiServer.ServiceLocation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EPiServer.Scheduler;

public class ScheduledJobExecutor(IServiceScopeFactory scopeFactory, ILogger<ScheduledJobExecutor> logger)
{
    /// <summary>
    /// Creates the job from the container, runs Execute on a pool thread and records the outcome
    /// on the descriptor. Cancelling the token calls Stop on a stoppable job. Returns the job's
    /// message, or the exception's message when it failed; null when the job was already running.
    /// </summary>
    public async Task<string?> RunAsync(ScheduledJobDescriptor descriptor, CancellationToken cancellationToken = default)
    {
        lock (descriptor)
        {
            if (descriptor.IsRunning)
            {
                return null;
            }

            descriptor.IsRunning = true;
        }

        try
        {
            await using var scope = scopeFactory.CreateAsyncScope();
            using var ambientScope = ServiceLocator.UseScope(scope.ServiceProvider);
            var job = (ScheduledJobBase)ActivatorUtilities.CreateInstance(scope.ServiceProvider, descriptor.JobType);
            job.StatusChanged += status => logger.LogInformation("{Job}: {Status}", descriptor.Name, status);
            await using var stop = cancellationToken.Register(() =>
            {
                if (job.IsStoppable)
                {
                    job.Stop();
                }
            });

            logger.LogInformation("Scheduled job {Job} started", descriptor.Name);
            descriptor.LastExecution = DateTime.Now;
            var message = await Task.Run(job.Execute, CancellationToken.None);
            descriptor.LastSucceeded = true;
            descriptor.LastMessage = message;
            logger.LogInformation("Scheduled job {Job} finished: {Message}", descriptor.Name, message);
            return message;
        }
        catch (Exception ex)
        {
            descriptor.LastSucceeded = false;
            descriptor.LastMessage = ex.Message;
            logger.LogError(ex, "Scheduled job {Job} failed", descriptor.Name);
            return ex.Message;
        }
        finally
        {
            descriptor.IsRunning = false;
        }
    }
}
