/*
 * Queues scan requests per site and issue category and drains them one at a time on a single
 * shared background task. A site/category pair never has more than one queued or running entry.
 * Each dequeued request waits for a global scan lock, reloads the site and calls ScanSiteAsync.
 * That method syncs the profile rows, loads existing findings, runs the analyzer for each matching
 * profile under a duty-cycle throttle, then writes the results and updates the profile totals.
 * Status objects are shared through two static maps, one for queued or running contexts and one
 * for the last finished context per pair, and the status lookup merges the two. Callers enqueue
 * first, then call StartScanningSiteAsync, which keeps draining until it sees the queue empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EPiServer;
using EPiServer.Core;
using EPiServer.Logging;
using Dorvatix.CMS.AiAssistant.Configuration;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Properties.Analyzers;
using Dorvatix.CMS.AiAssistant.AiTools.Sites;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Logs;
using Dorvatix.CMS.AiAssistant.Settings;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.IssueScanners
{
    /// <summary>
    /// Orchestrates the scan pipeline: ensures profile rows exist, runs the
    /// analyzer for each profile's category (throttled), and
    /// persists results to <see cref="ContentIssue"/> and
    /// <see cref="IssuePage"/>.
    /// </summary>
    internal class IssueScanner
    {
        /// <summary>
        /// Fixed key for the single drain task. Only this one entry ever lives in _globalScanners,
        /// so GetOrAdd works as a start-once gate.
        /// </summary>
        private static readonly Guid _globalScannerKey = new Guid("D9E627E1-5D3E-4BD7-BA47-424B47E74E05");
        /// <summary>
        /// Taken both when enqueueing and when the finished drain task is removed. An item enqueued
        /// after the drain loop exits is therefore either seen by the queue count check in
        /// StartScanningSiteAsync or lands after removal, where the next GetOrAdd creates a fresh
        /// drain task.
        /// </summary>
        private static readonly object _globalScannerLock = new object();
        /// <summary>
        /// ExecutionAndPublication makes callers that race on the same Lazy run the delegate once
        /// and await the same Task.
        /// </summary>
        private static readonly ConcurrentDictionary<Guid, Lazy<Task>> _globalScanners = new ConcurrentDictionary<Guid, Lazy<Task>>();

        /// <summary>
        /// FIFO of requests waiting to run; the drain loop is the only code that dequeues from it.
        /// </summary>
        private static readonly ConcurrentQueue<ScanSiteTaskContext> _scanSiteTaskContextQueue = new ConcurrentQueue<ScanSiteTaskContext>();
        /// <summary>
        /// Contexts that are queued or running. Having an entry here is what makes EnqueueOrJoin
        /// return the existing context instead of queuing a duplicate. The drain loop's finally
        /// removes it.
        /// </summary>
        private static readonly ConcurrentDictionary<(Guid SiteId, SiteProfileCategory Category), ScanSiteTaskContext> _scanSiteTaskContexts = new ConcurrentDictionary<(Guid SiteId, SiteProfileCategory Category), ScanSiteTaskContext>();
        /// <summary>
        /// Last finished context per pair, so its status stays readable after the run ends. It is
        /// cleared when a new run for the same pair is queued.
        /// </summary>
        private static readonly ConcurrentDictionary<(Guid SiteId, SiteProfileCategory Category), ScanSiteTaskContext> _lastScanSiteTaskContexts = new ConcurrentDictionary<(Guid SiteId, SiteProfileCategory Category), ScanSiteTaskContext>();

        private readonly SiteProfileSynchronizer _siteProfileSynchronizer;
        private readonly IssueSynchronizer _issueSynchronizer;
        private readonly IContentIssuePropertyLoader _contentIssuePropertyLoader;
        private readonly IContentRepository _contentRepository;
        private readonly IContentIssueRepository _contentIssueRepository;
        private readonly ISiteProfileRepository _siteProfileRepository;
        private readonly IIssuePageRepository _issuePageRepository;
        private readonly IIssuePageContentIssueRepository _issuePageContentIssueRepository;
        private readonly ExternalContentLister _externalContentLister;
        private readonly ContentOfContentTypeLister _contentOfContentTypeLister;
        private readonly IIssueAnalyzer _issueAnalyzer;
        private readonly IIssueScanLock _issueScanLock;
        private readonly ISiteProvider _siteProvider;
        private readonly IssueScanSettingStore _issueScanSettingStore;
        private readonly DorvatixOptions _options;
        private ILogger _logger;

        public IssueScanner(
            SiteProfileSynchronizer siteProfileSynchronizer,
            IssueSynchronizer contentIssueSynchronizer,
            IContentIssuePropertyLoader contentIssuePropertyLoader,
            IContentRepository contentRepository,
            IContentIssueRepository contentIssueRepository,
            ISiteProfileRepository siteProfileRepository,
            IIssuePageRepository issuePageRepository,
            IIssuePageContentIssueRepository issuePageContentIssueRepository,
            ExternalContentLister externalContentLister,
            ContentOfContentTypeLister contentOfContentTypeLister,
            IIssueAnalyzer issueAnalyzer,
            IIssueScanLock issueScanLock,
            ISiteProvider siteProvider,
            IssueScanSettingStore issueScanSettingStore,
            DorvatixOptions options)
        {
            _siteProfileSynchronizer = siteProfileSynchronizer;
            _issueSynchronizer = contentIssueSynchronizer;
            _contentIssuePropertyLoader = contentIssuePropertyLoader;
            _contentRepository = contentRepository;
            _contentIssueRepository = contentIssueRepository;
            _siteProfileRepository = siteProfileRepository;
            _issuePageRepository = issuePageRepository;
            _issuePageContentIssueRepository = issuePageContentIssueRepository;
            _externalContentLister = externalContentLister;
            _contentOfContentTypeLister = contentOfContentTypeLister;
            _issueAnalyzer = issueAnalyzer;
            _issueScanLock = issueScanLock;
            _siteProvider = siteProvider;
            _issueScanSettingStore = issueScanSettingStore;
            _options = options;
        }

        /// <summary>
        /// Created on first use and cached in _logger.
        /// </summary>
        private ILogger Logger => _logger ?? (_logger = LogManager.GetLogger(typeof(IssueScanner)));

        /// <summary>
        /// Same as the overload below with CancellationToken.None.
        /// </summary>
        public IReadOnlyList<ScanSiteTaskContext> EnqueueSiteContext(Site site, string mainLanguage, params SiteProfileCategory[] categories)
        {
            return EnqueueSiteContext(site, mainLanguage, CancellationToken.None, categories);
        }

        public IReadOnlyList<ScanSiteTaskContext> EnqueueSiteContext(Site site, string mainLanguage, CancellationToken cancellationToken, params SiteProfileCategory[] categories)
        {
            // Categories the scanner does not handle are dropped, so passing only such categories
            // queues nothing and returns an empty list. A repeated category joins the context made
            // for its first occurrence, so the same context appears twice in the result.
            categories = categories.Where(x => x.IsIssueScannerCategory()).ToArray();

            var contexts = new List<ScanSiteTaskContext>();
            foreach (var cat in categories)
            {
                contexts.Add(EnqueueOrJoin(site, cat, mainLanguage, cancellationToken));
            }

            return contexts;
        }

        /// <summary>
        /// Returns the queued or running context for the pair if there is one, so a joining request
        /// keeps that context's language and cancellation token and its own are ignored. If another
        /// thread adds the pair between TryGetValue and TryAdd, TryAdd fails and the next pass of
        /// the loop finds and returns the winner's context.
        /// </summary>
        private static ScanSiteTaskContext EnqueueOrJoin(Site site, SiteProfileCategory category, string mainLanguage, CancellationToken cancellationToken)
        {
            ScanSiteTaskContext siteTaskContext;
            ScanSiteStatus scanSiteStatus;
            ScanSiteTaskContext scanSiteTaskContext;

            do
            {
                if (_scanSiteTaskContexts.TryGetValue((site.Id, category), out siteTaskContext))
                {
                    return siteTaskContext;
                }

                scanSiteStatus = new ScanSiteStatus
                {
                    SiteId = site.Id,
                    IsRunning = true,
                    RunStatus = IssueScanRunStatus.Queued,
                    Started = DateTimeOffset.Now
                };

                scanSiteTaskContext = new ScanSiteTaskContext(site.Id, site.Name, scanSiteStatus, category, mainLanguage, cancellationToken);
            } while (!_scanSiteTaskContexts.TryAdd((site.Id, category), scanSiteTaskContext));

            // Dropping the old finished context matters for the category-wide status: that status
            // sums running and completed contexts, so keeping both would count the pair twice.
            _lastScanSiteTaskContexts.TryRemove((site.Id, category), out _);

            // Enqueue under the same lock the drain-task removal uses, so the queue count check
            // after removal cannot miss this item.
            lock (_globalScannerLock)
            {
                _scanSiteTaskContextQueue.Enqueue(scanSiteTaskContext);
            }

            return scanSiteTaskContext;
        }

        /// <summary>
        /// Makes sure the drain task exists and awaits it, so concurrent callers all await the same
        /// task. The outer loop runs again when work is still queued after that task finished, so a
        /// call returns only once the queue has been seen empty.
        /// </summary>
        public async Task StartScanningSiteAsync()
        {
            bool runAgain;
            do
            {
                Lazy<Task> scanner;
                lock (_globalScannerLock)
                {
                    // A new Lazy is built on every call, but GetOrAdd keeps only the first stored
                    // instance; the others are thrown away without running.
                    scanner = _globalScanners.GetOrAdd(_globalScannerKey, new Lazy<Task>(async () =>
                    {
                        while (_scanSiteTaskContextQueue.TryDequeue(out var scanSiteTaskContext))
                        {
                            var cancellationToken = scanSiteTaskContext.CancellationToken;

                            try
                            {
                                // A request cancelled while it waited in the queue stops here,
                                // before the lock is taken or the site is loaded.
                                cancellationToken.ThrowIfCancellationRequested();

                                // Global exclusion: serializes heavy analyzers across sites.
                                await using (await _issueScanLock.AcquireAsync(cancellationToken))
                                {
                                    // The status moves from Queued to running only once the lock
                                    // is held, so a request waiting behind another site's scan
                                    // still shows as queued.
                                    scanSiteTaskContext.ScanSiteStatus.MarkRunning();

                                    // The site can be deleted between enqueue and run; the throw
                                    // goes to the error branch below.
                                    var site = await _siteProvider.GetByIdAsync(scanSiteTaskContext.SiteId)
                                        ?? throw new InvalidOperationException($"The site {scanSiteTaskContext.SiteName} no longer exists.");

                                    // Passes the context's single category into the params array
                                    // of ScanSiteAsync.
                                    await ScanSiteAsync(
                                        site,
                                        scanSiteTaskContext.ScanSiteStatus,
                                        scanSiteTaskContext.MainLanguage,
                                        scanSiteTaskContext.Log,
                                        cancellationToken,
                                        scanSiteTaskContext.Category);
                                }

                                // This step is awaited, so the next queued request starts only
                                // after the delay. Task.Delay gets no token, so cancellation does
                                // not cut it short.
                                await Task.Run(async () =>
                                {
                                    // Delay completed process so status doesn't disappear if we were quick
                                    await Task.Delay(1500);

                                    scanSiteTaskContext.ScanSiteStatus.Finish();
                                });
                            }
                            catch (Exception) when (cancellationToken.IsCancellationRequested)
                            {
                                scanSiteTaskContext.ScanSiteStatus.MarkCancelled();
                                scanSiteTaskContext.Log.AppendLine($"Issue scan stopped for site {scanSiteTaskContext.SiteName}.<br/>");
                            }
                            catch (Exception e)
                            {
                                // The message names the site by Id, and the error count is keyed
                                // by the Id's string form.
                                var errorMessage = $"Issue scan failed for site {scanSiteTaskContext.SiteId}: {e.Message}.<br/>";

                                scanSiteTaskContext.ScanSiteStatus.MarkError(e.Message);
                                scanSiteTaskContext.Log.AppendLine(errorMessage).IncreaseErrorCount(scanSiteTaskContext.SiteId.ToString());
                                Logger.Error(errorMessage, e);
                            }
                            finally
                            {
                                // The context is published to _lastScanSiteTaskContexts before it
                                // leaves _scanSiteTaskContexts. A status reader therefore always
                                // finds it in at least one of the two maps.
                                scanSiteTaskContext.ScanSiteStatus.Finish();

                                _lastScanSiteTaskContexts.AddOrUpdate(
                                    (scanSiteTaskContext.SiteId, scanSiteTaskContext.Category),
                                    scanSiteTaskContext,
                                    (_, _) => scanSiteTaskContext);

                                _scanSiteTaskContexts.TryRemove((scanSiteTaskContext.SiteId, scanSiteTaskContext.Category), out _);
                            }
                        }
                    }, LazyThreadSafetyMode.ExecutionAndPublication));
                }

                // If the await throws, the finally still removes the finished task, but the
                // exception leaves the method and runAgain is never acted on.
                runAgain = false;
                try
                {
                    await scanner.Value;
                }
                finally
                {
                    lock (_globalScannerLock)
                    {
                        // Only a caller still holding the stored instance removes it. The queue
                        // count is then read under the lock, catching items enqueued after the
                        // drain loop found the queue empty but before removal.
                        if (_globalScanners.TryGetValue(_globalScannerKey, out var activeScanner) && activeScanner == scanner)
                        {
                            _globalScanners.TryRemove(_globalScannerKey, out _);
                            // Example: the drain loop exits on an empty queue, then request B is
                            // enqueued before this lock is taken. Count is 1, runAgain is true,
                            // and the next pass creates a new drain task that runs B.
                            runAgain = _scanSiteTaskContextQueue.Count > 0;
                        }
                        else
                        {
                            // Another caller already replaced this finished scanner.
                            runAgain = true;
                        }
                    }
                }
            }
            while (runAgain);
        }

        /// <summary>
        /// A null siteDefinitionId asks for a summary of all sites in the category.
        /// </summary>
        public ScanSiteStatus GetSiteScannerStatus(Guid? siteDefinitionId, SiteProfileCategory category)
        {
            return ResolveSiteScannerStatus(siteDefinitionId, category, _scanSiteTaskContexts, _lastScanSiteTaskContexts);
        }

        /// <summary>
        /// Reads the two maps passed in rather than the static fields. Running contexts win over
        /// completed ones. A null id gives a summary across sites for the category, and a fresh
        /// non-running status is returned when nothing matches.
        /// </summary>
        internal static ScanSiteStatus ResolveSiteScannerStatus(
            Guid? siteDefinitionId,
            SiteProfileCategory category,
            IReadOnlyDictionary<(Guid SiteId, SiteProfileCategory Category), ScanSiteTaskContext> runningContexts,
            IReadOnlyDictionary<(Guid SiteId, SiteProfileCategory Category), ScanSiteTaskContext> completedContexts)
        {
            if (!siteDefinitionId.HasValue)
            {
                var runningForCategory = runningContexts.Values.Where(x => x.Category == category).ToList();
                var completedForCategory = completedContexts.Values.Where(x => x.Category == category).ToList();
                var contextsForCategory = runningForCategory.Concat(completedForCategory).ToList();

                // While any site runs, totals add up running and completed contexts together. For
                // example, one site running with 5 missing and another finished with 3 gives
                // TotalMissing 8. The first non-null error wins, with running contexts first.
                // Started and Completed are left unset.
                if (runningForCategory.Count > 0)
                {
                    return new ScanSiteStatus
                    {
                        IsRunning = true,
                        RunStatus = IssueScanRunStatus.Running,
                        TotalMissing = contextsForCategory.Sum(x => x.ScanSiteStatus.TotalMissing),
                        TotalScannedItems = contextsForCategory.Sum(x => x.ScanSiteStatus.TotalScannedItems),
                        ErrorMessage = contextsForCategory.Select(x => x.ScanSiteStatus.ErrorMessage).FirstOrDefault(x => x != null)
                    };
                }

                if (completedForCategory.Count > 0)
                {
                    // With nothing running, any error on a completed context turns the whole
                    // summary into Error.
                    var errorMessage = completedForCategory.Select(x => x.ScanSiteStatus.ErrorMessage).FirstOrDefault(x => x != null);

                    // IsRunning still reports true if a completed context keeps that flag. Started
                    // is the earliest start and Completed the latest finish across sites.
                    return new ScanSiteStatus
                    {
                        IsRunning = completedForCategory.Any(x => x.ScanSiteStatus.IsRunning),
                        RunStatus = errorMessage == null
                            ? IssueScanRunStatus.Completed
                            : IssueScanRunStatus.Failed,
                        TotalMissing = completedForCategory.Sum(x => x.ScanSiteStatus.TotalMissing),
                        TotalScannedItems = completedForCategory.Sum(x => x.ScanSiteStatus.TotalScannedItems),
                        ErrorMessage = errorMessage,
                        Started = completedForCategory.Min(x => x.ScanSiteStatus.Started),
                        Completed = completedForCategory.Max(x => x.ScanSiteStatus.Completed)
                    };
                }
            }
            else
            {
                // For one site, the queued or running context is preferred over the last finished
                // one.
                if (runningContexts.TryGetValue((siteDefinitionId.Value, category), out var siteTaskContext))
                {
                    return siteTaskContext.ScanSiteStatus;
                }

                if (completedContexts.TryGetValue((siteDefinitionId.Value, category), out siteTaskContext))
                {
                    return siteTaskContext.ScanSiteStatus;
                }
            }

            // Nothing matches: a non-running status, with a null SiteId in the summary case.
            return new ScanSiteStatus
            {
                SiteId = siteDefinitionId,
                IsRunning = false
            };
        }

        /// <summary>
        /// Runs one site's scan for the given categories. Each matching profile is handled in its
        /// own try block, so a failure in one profile is logged and the loop moves on; only
        /// cancellation escapes. Per-site lookups and caches are built once and shared by every
        /// profile.
        /// </summary>
        private async Task ScanSiteAsync(Site site, ScanSiteStatus scanSiteStatus, string mainLanguage, ILogCollector log, CancellationToken cancellationToken, params SiteProfileCategory[] categories)
        {
            // Brings the profile rows for these categories up to date; the list returned is
            // filtered again by category in the loop.
            var siteProfiles = await _siteProfileSynchronizer.SyncSiteProfilesAsync(site, mainLanguage, categories);

            // Built once per site: the start page plus all its descendants. The comparer ignores
            // version, so references that differ only by version collapse into one. The set is
            // empty when the site has no start page.
            var siteContentReferences = GetSiteContentReferences(site);

            // Properties are loaded once for the union of issue types across all categories, then
            // narrowed per profile inside the loop.
            var contentIssueProperties = _contentIssuePropertyLoader.Load(
                categories
                    .SelectMany(x => x.ToContentIssueTypes())
                    .Distinct()
                    .ToArray());
            // Null when the site has no external content providers.
            var externalContentUsages = site.ExternalContentProviders != null ? _externalContentLister.List(site.ExternalContentProviders) : null;

            // Shared across all sibling profile contexts.
            var referencesToContent = new ReferencesToContentCache(
                contentLink => _contentRepository.GetReferencesToContent(contentLink, excludeDeleted: false));
            // These caches live for the whole site run, so lookups made for one language profile
            // are reused by the later profiles.
            var contentOfContentType = new ContentOfContentTypeCache(_contentOfContentTypeLister.List);
            var routedImageUrls = new RoutedImageUrlCache();

            // Scan throttle driven by the configured duty cycle.
            double dutyCycle = await _issueScanSettingStore.GetDutyCycleAsync();
            // One throttle instance paces both the loop below and the analyzers, which get it
            // through the context.
            var throttle = new ScanThrottle(dutyCycle);

            var sw = new Stopwatch();
            sw.Start();

            // Profile categories are stored as int, so the enum is cast to compare them.
            foreach (var siteProfile in siteProfiles.Where(sp => categories.Any(c => (int)c == sp.Category)))
            {
                // A cancellation thrown here is not caught by the per-profile handlers, because
                // they sit inside the try below; it goes straight up to the drain loop.
                cancellationToken.ThrowIfCancellationRequested();
                await throttle.PauseAsync(cancellationToken);

                try
                {
                    // Times this profile only; sw above times the whole site.
                    var stopWatch = Stopwatch.StartNew();
                    stopWatch.Start();

                    // Shows the culture's English name when the stored code resolves, otherwise
                    // the raw code.
                    var language = CultureHelpers.TryGetCultureInfo(siteProfile.Language, out var ci) ? ci.EnglishName : siteProfile.Language;
                    log.AppendLine($"&#128269; {site.Name}: Scanning the <b>{language}</b> site for {(SiteProfileCategory)siteProfile.Category} issues.<br>");

                    var siteProfileContentIssueTypes = ((SiteProfileCategory)siteProfile.Category).ToContentIssueTypes();
                    var siteProfileContentIssueProperties = contentIssueProperties
                        .Where(x => siteProfileContentIssueTypes.Contains(x.ContentIssueType));

                    // Starts at zero so the count saved by UpdateTotalItems holds only what this
                    // run records on the profile.
                    siteProfile.TotalItems = 0;

                    // Existing rows are loaded before analysis and handed to the context. Each map
                    // is keyed by SiteProfileId and then by row, and only the issue types of this
                    // profile's category are included.
                    var existContentIssues = await GetExistContentIssuesAsync(siteProfileContentIssueTypes, siteProfile.Id);
                    var existIssuePages = await GetExistIssuePagesAsync(siteProfile);
                    var existIssuePageContentIssues = await GetExistIssuePageContentIssuesAsync(siteProfileContentIssueTypes, siteProfile.Id);

                    // WriteBatchSize is clamped to at least 1, so a configured 0 or negative value
                    // becomes 1.
                    var context = new IssueScannerContext(mainLanguage, siteProfile, scanSiteStatus, siteContentReferences, siteProfileContentIssueProperties, existContentIssues, existIssuePages, existIssuePageContentIssues)
                    {
                        ContentIssueTypes = siteProfileContentIssueTypes,
                        Log = log,
                        ExternalContentProviders = site.ExternalContentProviders,
                        ExternalContentUsages = externalContentUsages,
                        ReferencesToContent = referencesToContent,
                        ContentOfContentType = contentOfContentType,
                        RoutedImageUrls = routedImageUrls,
                        Throttle = throttle,
                        WriteBatchSize = Math.Max(1, _options.AiAssistantOptions.IssueScanWriteBatchSize)
                    };

                    // Wire the synchroniser's batch writer into the context so analyzers
                    // can trigger periodic flushes during long internal/external scans.
                    var syncPlanner = _issueSynchronizer.CreatePlanner(context);
                    // Set after the context is built, because the planner is created from the
                    // context; the lambda reuses that one planner for every batch.
                    context.WriteBatchAsync = () => _issueSynchronizer.WriteBatchAsync(context, syncPlanner);

                    if (site.IsExternal)
                    {
                        await _issueAnalyzer.AnalyzeExternalAsync(context, cancellationToken);
                    }
                    else
                    {
                        await _issueAnalyzer.AnalyzeAsync(context, cancellationToken);
                    }

                    SiteProfileProjected liveSiteProfile = null;

                    // Short-circuit so sync paths don't run against partial (or empty) data.
                    if (context.AnalysisException is { } analysisException)
                    {
                        // The wrapped exception goes to the general catch below. This profile is
                        // logged as failed, FinishAsync and the total updates are skipped for it,
                        // and the loop goes on to the next profile.
                        throw new InvalidOperationException($"Issue analysis failed for site profile {siteProfile.Id}: {analysisException.Message}.", analysisException);
                    }

                    // Totals are updated and the profile re-read only after this final write has
                    // completed.
                    await _issueSynchronizer.FinishAsync(context, syncPlanner, cancellationToken);

                    await UpdateTotalItems(siteProfile);
                    await UpdateTotalIssuePages(siteProfile);

                    // Re-read so the log reports the totals as stored rather than the in-memory
                    // values.
                    liveSiteProfile = await _siteProfileRepository.ProjectByIdAsync(siteProfile.Id);
                    stopWatch.Stop();

                    // If the projection is not found, the message falls back to the in-memory
                    // TotalIssuePages.
                    if (liveSiteProfile == null)
                    {
                        log.AppendLine($"Found {siteProfile.TotalIssuePages} issue pages in {stopWatch.Elapsed.ToReadableString()}.<br/>");
                    }
                    else
                    {
                        // Broken links report their missing count; every other category reports
                        // unresolved issue pages.
                        var total = (int)liveSiteProfile.Category == (int)SiteProfileCategory.BrokenLinks
                            ? liveSiteProfile.TotalMissing
                            : liveSiteProfile.TotalUnresolvedIssuePages;
                        log.AppendLine($"Found {total} issues in {stopWatch.Elapsed.ToReadableString()}.<br/>");
                    }
                }
                catch (Exception) when (cancellationToken.IsCancellationRequested)
                {
                    // Rethrown so the drain loop marks the run as cancelled instead of as an
                    // error.
                    throw;
                }
                catch (Exception ex)
                {
                    var errorMessage = $"Scan failed: {ex.Message}.<br/>";
                    // The shared site status takes this profile's error, but the remaining
                    // profiles still run. When several profiles fail, the status holds whatever
                    // MarkError keeps from its calls.
                    scanSiteStatus.MarkError(ex.Message);
                    log.AppendLine(errorMessage).IncreaseErrorCount(siteProfile.SiteDefinitionId.ToString());
                    Logger.Error(errorMessage, ex);
                }
            }

            // Reached only when no cancellation escaped the loop, so stopped scans log no elapsed
            // time.
            sw.Stop();
            Logger.Information("Issue scanner completed in: " + sw.Elapsed);
        }

        /// <summary>
        /// Saves only the TotalItems column, by name, leaving the other profile fields untouched.
        /// </summary>
        private async Task UpdateTotalItems(SiteProfile siteProfile)
        {
            var parameters = new Dictionary<string, object>
            {
                { nameof(SiteProfile.TotalItems), siteProfile.TotalItems }
            };

            await _siteProfileRepository.UpdateByIdAsync(siteProfile.Id, parameters);
        }

        private async Task UpdateTotalIssuePages(SiteProfile siteProfile)
        {
            // Leaves the recount of issue pages to the repository, after the batch writes are
            // done.
            await _siteProfileRepository.UpdateTotalIssuePages(siteProfile.Id);
        }

        /// <summary>
        /// Set of the start page and all its descendants, compared without version; empty when the
        /// site has no start page.
        /// </summary>
        private HashSet<ContentReference> GetSiteContentReferences(Site site)
        {
            var siteContentReference = new HashSet<ContentReference>(ContentReferenceComparer.IgnoreVersion);

            if (site.StartPage != null)
            {
                siteContentReference.Add(site.StartPage);

                foreach (var startPageDescendentReference in _contentRepository.GetDescendents(site.StartPage))
                {
                    siteContentReference.Add(startPageDescendentReference);
                }
            }

            return siteContentReference;
        }

        /// <summary>
        /// Groups issues by their own SiteProfileId, then by Id. A repeated Id within one profile
        /// would make the inner Add throw.
        /// </summary>
        private async Task<Dictionary<Guid, Dictionary<Guid, ContentIssue>>> GetExistContentIssuesAsync(ContentIssueType[] contentIssueTypes, Guid siteProfileId)
        {
            var existContentIssues = new Dictionary<Guid, Dictionary<Guid, ContentIssue>>();

            var contentIssues = await _contentIssueRepository.GetManyForScanAsync(contentIssueTypes, siteProfileId);
            foreach (var contentIssue in contentIssues)
            {
                if (!existContentIssues.TryGetValue(contentIssue.SiteProfileId, out var contentIssuesDict))
                {
                    contentIssuesDict = new Dictionary<Guid, ContentIssue>();
                    existContentIssues.Add(contentIssue.SiteProfileId, contentIssuesDict);
                }

                contentIssuesDict.Add(contentIssue.Id, contentIssue);
            }

            return existContentIssues;
        }

        /// <summary>
        /// Rows are fetched for the profile and then filtered by language in memory, ignoring case.
        /// PageKey is computed on each kept page before it is indexed by profile and Id.
        /// </summary>
        private async Task<Dictionary<Guid, Dictionary<Guid, IssuePage>>> GetExistIssuePagesAsync(SiteProfile siteProfile)
        {
            var existIssuePages = new Dictionary<Guid, Dictionary<Guid, IssuePage>>();

            var issuePages = await _issuePageRepository.GetManyAsync("SiteProfileId = @SiteProfileId", new Dictionary<string, object> { ["SiteProfileId"] = siteProfile.Id });
            foreach (var issuePage in issuePages.Where(x => string.Equals(x.Language, siteProfile.Language, StringComparison.OrdinalIgnoreCase)))
            {
                issuePage.PageKey = KeyBuilder.PageKey(siteProfile.SiteDefinitionId, issuePage);

                if (!existIssuePages.TryGetValue(issuePage.SiteProfileId, out var issuePagesDict))
                {
                    issuePagesDict = new Dictionary<Guid, IssuePage>();
                    existIssuePages.Add(issuePage.SiteProfileId, issuePagesDict);
                }

                issuePagesDict.Add(issuePage.Id, issuePage);
            }

            return existIssuePages;
        }

        /// <summary>
        /// Copies four fields from each projection (Id, ContentIssueId, IssuePageId, IsResolved)
        /// into new entities, grouped by SiteProfileId in a list that keeps duplicates.
        /// </summary>
        private async Task<Dictionary<Guid, List<IssuePageContentIssue>>> GetExistIssuePageContentIssuesAsync(ContentIssueType[] contentIssueTypes, Guid siteProfileId)
        {
            var existIssuePageContentIssues = new Dictionary<Guid, List<IssuePageContentIssue>>();

            var issuePageContentIssues = await _issuePageContentIssueRepository.ProjectManyAsync(contentIssueTypes, siteProfileId);
            foreach (var issuePageContentIssue in issuePageContentIssues)
            {
                if (!existIssuePageContentIssues.TryGetValue(issuePageContentIssue.SiteProfileId, out var issuePageContentIssuesList))
                {
                    issuePageContentIssuesList = new List<IssuePageContentIssue>();
                    existIssuePageContentIssues.Add(issuePageContentIssue.SiteProfileId, issuePageContentIssuesList);
                }

                issuePageContentIssuesList.Add(new IssuePageContentIssue
                {
                    Id = issuePageContentIssue.Id,
                    ContentIssueId = issuePageContentIssue.ContentIssueId,
                    IssuePageId = issuePageContentIssue.IssuePageId,
                    IsResolved = issuePageContentIssue.IsResolved
                });
            }

            return existIssuePageContentIssues;
        }
    }
}
