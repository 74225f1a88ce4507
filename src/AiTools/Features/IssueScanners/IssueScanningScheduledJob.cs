/*
 * Exposes the issue scan as a scheduled job and hands the work to IssueScanningJobRunner,
 * returning its log as the job's result message.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.Infrastructure;
using Dorvatix.CMS.AiAssistant.Infrastructure.Activation;
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using EPiServer.Scheduler;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners
{
    [ScheduledJob(DisplayName = "AI Assistant Content Issue Scanner", Description = "The scanner identifies missing alt text in images, as well as missing meta titles and descriptions on pages. It generates reports in the Dorvatix AI Assistant add-on to help you quickly address these issues, and improving SEO and accessibility.", IntervalType = ScheduledIntervalType.Days, IntervalLength = 1, InitialTime = "02:00:00")]
    internal class IssueScanningScheduledJob : AsyncScheduledJobBase
    {
        /// <summary>
        /// Services are resolved from this provider at execution time, so the runner is created for
        /// each run.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public IssueScanningScheduledJob(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The logger is created on first access and cached in the base class field.
        /// </summary>
        protected override EPiServer.Logging.ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(IssueScanningScheduledJob)));

        public override async Task<string> ExecuteAsync(CancellationToken cancellationToken = default)
        {
            // GetService returns null when the options aren't registered; when the check fails,
            // nothing is scanned and the message becomes the job result.
            var options = _serviceProvider.GetService<DorvatixOptions>();
            if (!AiAssistantActivation.IsEnabled(options))
            {
                return "AI Assistant is turned off; job skipped.";
            }

            // GetRequiredService throws if the runner isn't registered. The base class's
            // OnStatusChanged carries per-site progress to the job status.
            var runner = _serviceProvider.GetRequiredService<IssueScanningJobRunner>();
            return await runner.RunAsync(OnStatusChanged, cancellationToken);
        }
    }
}
