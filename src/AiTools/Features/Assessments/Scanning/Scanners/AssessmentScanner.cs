/*
 * Runs the site assessment scans. Each queued site profile gets an AssessmentScanStatus and a run
 * in the analyzer service (which hands out the ScanId); one shared background task then drains
 * the queue one profile at a time: it lists the published pages under the site's start page in
 * the profile's language, and for every page and assessment type asks the registered page scanner
 * (the analyzer's api/Scan) for a result, recording progress on the status. Failures the analyzer
 * did not record itself are reported to it, and the run is closed with its final counts. The
 * queue and statuses are static, like IssueScanner's, because the scanner is resolved per request
 * while the run outlives it; the background work takes its services from a scope of its own.
 */
using System.Collections.Concurrent;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Pages;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Assessments.Scanning.Scanners;

/// <summary>
/// Only the run id and the injected services belong to the instance. Everything a run needs later
/// lives in the static fields, so any instance can list and stop runs queued through another.
/// </summary>
internal class AssessmentScanner(IAnalyzerScanRunClient scanRunClient, IServiceScopeFactory scopeFactory)
{
    /// <summary>
    /// Guards the queue together with _drainTask, so enqueueing, starting the drain task and the
    /// task finding the queue empty cannot interleave.
    /// </summary>
    private static readonly object _lock = new();
    private static readonly ConcurrentQueue<ScanAssessmentTaskContext> _queue = new();
    /// <summary>
    /// Queued or running contexts by site profile id, and the last finished one per profile.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, ScanAssessmentTaskContext> _active = new();
    /// <summary>
    /// Keeps each profile's finished context so its status can still be listed after it leaves
    /// _active; a new enqueue of that profile removes it.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, ScanAssessmentTaskContext> _last = new();
    /// <summary>
    /// Null or completed when no drain task is running. StartScanning sets it, and the task clears
    /// it itself when it finds the queue empty.
    /// </summary>
    private static Task? _drainTask;

    private static readonly ILogger _logger = LogManager.GetLogger(typeof(AssessmentScanner));

    /// <summary>
    /// The profiles queued through one scanner instance (one request) share a run id, which is
    /// what StopAsync takes.
    /// </summary>
    private readonly Guid _runId = Guid.NewGuid();

    /// <summary>
    /// True from the moment a profile is queued until its run has been finished and it has been
    /// moved to _last.
    /// </summary>
    public bool HasActiveRun() => !_active.IsEmpty;

    public Task<List<AssessmentScanStatus>> GetStatusListAsync()
    {
        // Active statuses come first, then the last finished status of each profile that is not
        // active now, so a profile is never listed twice.
        var statuses = _active.Values
            .Concat(_last.Where(x => !_active.ContainsKey(x.Key)).Select(x => x.Value))
            .Select(x => x.ScanSiteStatus)
            .ToList();
        return Task.FromResult(statuses);
    }

    /// <summary>
    /// Returns null when the profile is already queued or running. Opening the analyzer run may
    /// throw; nothing is queued then.
    /// </summary>
    public async Task<AssessmentScanStatus?> EnqueueSiteProfileContextAsync(Site site, SiteProfile siteProfile, string uiLanguage, AssessmentType[] assessmentTypes)
    {
        // This is a quick check before the analyzer run is opened. The TryAdd below is the check
        // that holds when two requests queue the same profile at once.
        if (_active.ContainsKey(siteProfile.Id))
        {
            return null;
        }

        // The status starts as Queued, with one ScanAssessmentTypeStatus per requested type; a
        // blank UI language falls back to "en".
        var status = new AssessmentScanStatus
        {
            RunId = _runId,
            SiteId = site.Id,
            SiteProfileId = siteProfile.Id,
            SiteName = site.Name,
            Language = siteProfile.Language,
            UiLanguage = string.IsNullOrWhiteSpace(uiLanguage) ? "en" : uiLanguage,
            TracksAnalyzerRun = true,
            IsRunning = true,
            Status = AssessmentRunStatus.Queued,
            Started = DateTimeOffset.Now,
            Updated = DateTimeOffset.Now,
            AssessmentTypes = assessmentTypes.ToDictionary(x => x, _ => new ScanAssessmentTypeStatus())
        };

        // The run is opened before the context is added, so an analyzer failure throws out of here
        // and leaves nothing queued or active.
        var run = await scanRunClient.StartAsync(status);
        // Without a ScanId, page errors are not reported and FinishRunAsync does nothing, but the
        // scan itself still runs.
        status.ScanId = run?.ScanId ?? string.Empty;

        var context = new ScanAssessmentTaskContext(site, _runId, siteProfile, status, assessmentTypes);
        // If another request added this profile after the check above, TryAdd fails and null is
        // returned.
        if (!_active.TryAdd(siteProfile.Id, context))
        {
            return null;
        }

        // A stale finished entry is dropped so the listing shows the new queued status instead.
        _last.TryRemove(siteProfile.Id, out _);
        // Enqueueing does not start any work; StartScanning must follow for the queue to be
        // drained.
        lock (_lock)
        {
            _queue.Enqueue(context);
        }

        return status;
    }

    public void StartScanning()
    {
        lock (_lock)
        {
            // A running drain task picks up new queue entries itself, so at most one drain task
            // runs at a time.
            if (_drainTask is { IsCompleted: false })
            {
                return;
            }

            // This assignment happens inside the lock, and DrainAsync takes the same lock before
            // its first dequeue. The task therefore cannot clear _drainTask before it is stored
            // here.
            _drainTask = Task.Run(DrainAsync);
        }
    }

    /// <summary>
    /// Contexts from other runs, or from profiles outside allowedSiteProfileIds, are left alone.
    /// The returned list holds only the statuses asked to stop; an empty list means none matched.
    /// </summary>
    public Task<List<AssessmentScanStatus>> StopAsync(Guid runId, HashSet<Guid> allowedSiteProfileIds)
    {
        List<AssessmentScanStatus> stopped = [];
        foreach (var (siteProfileId, context) in _active)
        {
            if (context.RunId != runId || !allowedSiteProfileIds.Contains(siteProfileId))
            {
                continue;
            }

            // The status reads StopRequested until the scan loop sees the stop at the next page
            // and sets Stop. A page scan in progress when the stop arrives may end as Skipped.
            context.ScanSiteStatus.Status = AssessmentRunStatus.StopRequested;
            context.ScanSiteStatus.Updated = DateTimeOffset.Now;
            context.RequestStop();
            stopped.Add(context.ScanSiteStatus);
        }

        return Task.FromResult(stopped);
    }

    /// <summary>
    /// Processes profiles strictly one after another, each in its own service scope.
    /// </summary>
    private async Task DrainAsync()
    {
        while (true)
        {
            ScanAssessmentTaskContext? context;
            lock (_lock)
            {
                // Finding the queue empty and clearing _drainTask happen in one lock. An entry
                // enqueued before StartScanning is therefore either dequeued by this loop or
                // picked up by a new task.
                if (!_queue.TryDequeue(out context))
                {
                    _drainTask = null;
                    return;
                }
            }

            // The scope lives for one profile, so the scoped services of one scan are disposed
            // before the next profile begins.
            using var scope = scopeFactory.CreateScope();
            var runClient = scope.ServiceProvider.GetRequiredService<IAnalyzerScanRunClient>();
            try
            {
                await ScanSiteProfileAsync(scope.ServiceProvider, runClient, context);
            }
            catch (Exception ex)
            {
                _logger.Error($"Assessment scan of {context.Site.Name} ({context.SiteProfile.Language}) failed.", ex);
                // An exception that escapes the scan ends the whole profile as Failed with its
                // message. Counts for pages already processed are kept.
                context.ScanSiteStatus.Status = AssessmentRunStatus.Failed;
                context.ScanSiteStatus.ErrorMessage = ex.Message;
            }
            finally
            {
                // The finally block runs on success, stop and failure alike, so every profile's
                // run is closed and the profile is freed for a new scan.
                var status = context.ScanSiteStatus;
                status.IsRunning = false;
                status.ClearCurrentPage();
                status.Completed = DateTimeOffset.Now;
                status.Updated = status.Completed;
                // The analyzer run is closed before the profile leaves _active, so a new scan of
                // the profile cannot be queued while this run is being closed. FinishRunAsync logs
                // failures instead of throwing, so the steps below always run.
                await FinishRunAsync(runClient, status);
                _active.TryRemove(context.SiteProfile.Id, out _);
                _last[context.SiteProfile.Id] = context;
                // Complete is the last step, after the status is final and stored in _last.
                context.Complete();
            }
        }
    }

    /// <summary>
    /// Services are resolved from the drain task's scope, not from the request that queued the
    /// profile.
    /// </summary>
    private static async Task ScanSiteProfileAsync(IServiceProvider services, IAnalyzerScanRunClient runClient, ScanAssessmentTaskContext context)
    {
        var status = context.ScanSiteStatus;
        var contentLoader = services.GetRequiredService<IContentLoader>();
        var contentVersionRepository = services.GetRequiredService<IContentVersionRepository>();
        var urlHelper = services.GetRequiredService<OptimizelyUrlHelper>();
        var htmlRetriever = services.GetRequiredService<PageHtmlRetriever>();
        var registry = services.GetRequiredService<IAssessmentPageScannerRegistry>();
        var issuePageRepository = services.GetRequiredService<IIssuePageRepository>();
        var language = context.SiteProfile.Language;
        var languageSelector = new LanguageSelector(language);

        status.Status = AssessmentRunStatus.Running;
        status.Updated = DateTimeOffset.Now;

        // The start page and its descendants are each loaded as PageData in the profile's
        // language. Items that are not pages or cannot be loaded become null and are dropped, and
        // a page whose loaded language differs from the profile's is left out.
        var pages = new[] { context.Site.StartPage }
            .Concat(contentLoader.GetDescendents(context.Site.StartPage))
            .Select(x => contentLoader.TryGet<PageData>(x, languageSelector, out var page) ? page : null)
            .OfType<PageData>()
            .Where(x => string.Equals(x.Language?.Name, language, StringComparison.OrdinalIgnoreCase))
            .ToList();

        status.TotalPages = pages.Count;
        // Every page is keyed by its version-less reference string (e.g. "42" rather than "42_7")
        // and expects every requested assessment type.
        status.InitializeItems(pages.ToDictionary(
            x => x.ContentLink.ToReferenceWithoutVersion().ToString(),
            _ => context.AssessmentTypes.ToHashSet()));

        foreach (var page in pages)
        {
            // A stop is honoured only between pages: the types of the page in progress are worked
            // through first, though a scanner given the cancelled token may end early.
            if (context.CancellationToken.IsCancellationRequested)
            {
                status.Status = AssessmentRunStatus.Stop;
                return;
            }

            var contentKey = page.ContentLink.ToReferenceWithoutVersion().ToString();
            var publicUrl = urlHelper.GetPublicUrl(page.ContentLink, language);
            // Only the status code and ETag of the public page are kept, and the request uses the
            // run's cancellation token.
            var (statusCode, etag, _) = await htmlRetriever.GetPagePublicMetadataAsync(publicUrl, context.CancellationToken);
            AssessmentContentMetadata? metadata = null;
            try
            {
                metadata = AssessmentContentMetadata.FromContent(page, language, contentVersionRepository);
            }
            catch (InvalidOperationException)
            {
                // Unpublished in this language: the scan goes on without the version fields.
            }

            // Finds or creates the profile's IssuePage row for this page before any type is
            // scanned, so every scanner receives its id.
            var issuePageId = await GetIssuePageIdAsync(issuePageRepository, context.SiteProfile, page, language);
            var pageContext = new AssessmentPageScanContext(context.Site, context.SiteProfile, page.ContentLink, language, publicUrl,
                statusCode, issuePageId, page.Name, status.ScanId, metadata?.ContentId, metadata?.ChangedDate,
                metadata?.ContentVersion, etag, status.UiLanguage);

            // Types are scanned in the order they were requested, each with the same page context.
            foreach (var assessmentType in context.AssessmentTypes)
            {
                status.SetCurrentPage(publicUrl, page.Name, assessmentType);
                var result = await ScanPageAsync(registry, assessmentType, pageContext, context.CancellationToken);
                // Success wins over skipped; a result that is neither successful nor skipped
                // counts as failed.
                var pageStatus = result.IsSuccess ? AssessmentRunPageStatus.Completed
                    : result.IsSkipped ? AssessmentRunPageStatus.Skipped
                    : AssessmentRunPageStatus.Failed;

                // Errors the analyzer already stored are not sent again, and without a ScanId
                // there is no run to report them to.
                if (pageStatus == AssessmentRunPageStatus.Failed && !result.ErrorRecordedInAnalyzer && !string.IsNullOrEmpty(status.ScanId))
                {
                    await ReportErrorAsync(runClient, status.ScanId, new AnalyzerScanError
                    {
                        Url = publicUrl,
                        PageName = page.Name,
                        ContentReference = contentKey,
                        AssessmentType = assessmentType,
                        Message = result.ErrorMessage ?? string.Empty,
                        OccurredAtUtc = DateTimeOffset.UtcNow
                    });
                }

                // Each type's progress is marked per page, right after its result.
                status.MarkItemsProcessed(assessmentType, [(contentKey, pageStatus)]);
            }
        }

        // Reached only when the loop has gone through every page without a stop.
        status.Status = AssessmentRunStatus.Completed;
    }

    private static async Task<AssessmentPageScanResult> ScanPageAsync(IAssessmentPageScannerRegistry registry, AssessmentType assessmentType,
        AssessmentPageScanContext pageContext, CancellationToken cancellationToken)
    {
        // Only the first scanner registered for a type is used. With none registered, the page
        // counts as skipped for that type rather than failed.
        var scanner = registry.GetScanners(assessmentType).FirstOrDefault();
        if (scanner is null)
        {
            return AssessmentPageScanResult.Skipped($"No page scanner is registered for assessment type {assessmentType}.");
        }

        try
        {
            return await scanner.ScanAsync(pageContext, cancellationToken);
        }
        catch (OperationCanceledException)
        {
            // A cancelled page scan is recorded as skipped, so stopping a run adds no errors. Any
            // other exception reaches DrainAsync and fails the profile.
            return AssessmentPageScanResult.Skipped("The scan was stopped.");
        }
    }

    private static async Task<Guid> GetIssuePageIdAsync(IIssuePageRepository repository, SiteProfile siteProfile, PageData page, string language)
    {
        var contentReference = page.ContentLink.ToReferenceWithoutVersion();
        // Looks up the issue page by profile, version-less reference and language; the first match
        // is used.
        var issuePage = (await repository.GetBySiteProfileAsync([siteProfile.Id], contentReference, language)).FirstOrDefault();
        if (issuePage is not null)
        {
            return issuePage.Id;
        }

        // On a miss, a row is inserted with the reference split into its ID and provider name, and
        // the new id is returned.
        return await repository.InsertAsync(new IssuePage
        {
            ContentReferenceId = contentReference.ID,
            ProviderName = contentReference.ProviderName,
            Language = language,
            PageName = page.Name,
            SiteProfileId = siteProfile.Id
        });
    }

    /// <summary>
    /// A failed error report is logged as a warning and the scan continues.
    /// </summary>
    private static async Task ReportErrorAsync(IAnalyzerScanRunClient runClient, string scanId, AnalyzerScanError error)
    {
        try
        {
            await runClient.ReportErrorAsync(scanId, error);
        }
        catch (Exception ex)
        {
            _logger.Warning($"Could not report a scan error to the analyzer: {ex.Message}");
        }
    }

    private static async Task FinishRunAsync(IAnalyzerScanRunClient runClient, AssessmentScanStatus status)
    {
        // An empty ScanId means no analyzer run was opened for this status, so there is nothing to
        // close.
        if (string.IsNullOrEmpty(status.ScanId))
        {
            return;
        }

        try
        {
            await runClient.FinishAsync(status);
        }
        catch (Exception ex)
        {
            _logger.Warning($"Could not finish the analyzer scan run {status.ScanId}: {ex.Message}");
        }
    }
}
