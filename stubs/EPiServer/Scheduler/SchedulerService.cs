// Part of the CMS stand-in (EPiServer.*): the scheduler; runs each job when its interval comes round.
using Microsoft.Extensions.Hosting;

namespace EPiServer.Scheduler;

public class SchedulerService(ScheduledJobRegistry registry, ScheduledJobExecutor executor) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var jobs = registry.List();
        var now = DateTime.Now;
        foreach (var job in jobs)
        {
            job.NextExecution = job.GetNextExecution(now);
        }

        while (!stoppingToken.IsCancellationRequested)
        {
            now = DateTime.Now;
            foreach (var job in jobs.Where(j => j.NextExecution <= now))
            {
                job.NextExecution = job.GetNextExecution(now);
                _ = executor.RunAsync(job, stoppingToken);
            }

            var next = jobs.Where(j => j.NextExecution.HasValue).Select(j => j.NextExecution!.Value).DefaultIfEmpty(now.AddMinutes(1)).Min();
            var wait = next - DateTime.Now;
            // Waking at least once a minute keeps the schedule right when the clock is changed.
            await Task.Delay(wait < TimeSpan.Zero ? TimeSpan.Zero : wait > TimeSpan.FromMinutes(1) ? TimeSpan.FromMinutes(1) : wait, stoppingToken)
                .ContinueWith(_ => { }, CancellationToken.None);
        }
    }
}
