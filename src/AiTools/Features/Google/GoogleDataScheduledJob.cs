/*
 * Registers an hourly job with the CMS scheduler. The job resolves the options and returns early
 * with a message when the AI Assistant is disabled. Otherwise it resolves the runner and returns
 * the runner's log as the job result, routing progress to the base class's OnStatusChanged.
 */
using EPiServer.DataAbstraction;
using EPiServer.Scheduler;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Google;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Activation;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Google;

[ScheduledJob(GUID = Guid,
    DisplayName = "AI Assistant Google Search and Analytics Synchronization",
    Description = "Synchronizes data from Google Search Console and Google Analytics for connected accounts and sites.",
    IntervalType = ScheduledIntervalType.Hours,
    IntervalLength = 1,
    InitialTime = "04:00:00",
    Restartable = true)]
internal class GoogleDataScheduledJob : AsyncScheduledJobBase
{
    /// <summary>
    /// Referenced by the ScheduledJob attribute; the scheduler identifies the job by this value, so
    /// changing it registers a different job.
    /// </summary>
    public const string Guid = "2602e5ab-ef5c-4899-a155-a97873b25369";
    private readonly IServiceProvider _serviceProvider;

    public GoogleDataScheduledJob(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    /// <summary>
    /// _logger is not declared in this class and belongs to the base; it is created on first
    /// access.
    /// </summary>
    protected override EPiServer.Logging.ILogger Logger => _logger ?? (_logger = EPiServer.Logging.LogManager.GetLogger(typeof(GoogleDataScheduledJob)));

    public override async Task<string> ExecuteAsync(CancellationToken cancellationToken = default)
    {
        var options = _serviceProvider.GetService<DorvatixOptions>()!;
        if (!AiAssistantActivation.IsEnabled(options))
        {
            return "AI Assistant is turned off; job skipped.";
        }

        // Resolved at execution time rather than injected, so each run takes the runner and its
        // dependencies from the provider.
        var runner = _serviceProvider.GetRequiredService<GoogleDataJobRunner>();
        return await runner.RunAsync(OnStatusChanged, cancellationToken);
    }
}
