/*
 * Turns content issues into AI text suggestions by two routes. A direct call runs one request at
 * once and shares the task among concurrent callers. The batch route groups issues into
 * per-site-profile tasks, each with its own priority queue of lazily started requests. StartAsync
 * runs one global loop that drains the site profiles in order and runs their requests one at a
 * time. It re-queues failed items once at high priority after a delay and writes a log row per
 * run. The queues and workers are static, so every instance shares them. GetStatusesAsync merges
 * the live tasks with stored logs into one progress model per language. Each request checks the
 * owner content and the user's permission, picks an instruction, calls the text service, then
 * saves and optionally publishes the result, or stores the error on the issue.
 */
using Dorvatix.CMS.AiAssistant.AiTools.Features.ContentIssues;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.Permissions;
using Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextIssueValidators;
using Dorvatix.CMS.AiAssistant.Data;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Data.Repositories;
using Dorvatix.CMS.AiAssistant.Data.Types;
using Dorvatix.CMS.AiAssistant.Exceptions;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Helpers;
using Dorvatix.CMS.AiAssistant.Infrastructure.Localization;
using Dorvatix.CMS.AiAssistant.Prompts;
using Dorvatix.CMS.AiAssistant.TextSuggestions;
using Dorvatix.Licensing;
using EPiServer.Core;
using EPiServer.Logging;
using EPiServer.Security;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace Dorvatix.CMS.AiAssistant.AiTools.Features.Shared.TextGenerators;

/// <summary>
/// The only per-instance state is the cached logger. All queue and worker state lives in static
/// fields, so any instance created by the container sees the same batches and the same running
/// loop.
/// </summary>
internal class TextGenerator(
    IContentIssueRepository contentIssueRepository,
    IIssuePageContentIssueRepository issuePageContentIssueRepository,
    ITextGenerationLogRepository textGenerationLogRepository,
    IContentIssueContentLoader contentIssueContentLoader,
    IAltTextIssueValidator altTextIssueValidator,
    IAiToolsAiRequestModelBuilder requestModelBuilder,
    TextSuggestionService textSuggestionService,
    ContentPublisherMediator publisherMediator,
    ExternalMetadataServiceResolver externalMetadataServiceResolver,
    OptimizelyUrlHelper urlHelper,
    IPrincipalAccessor principalAccessor,
    ILocalizationService localizationService,
    IPermissionEvaluator permissionEvaluator,
    IPromptContextBuilder promptContextBuilder)
{
    // Maximum time in milliseconds the system will wait before retrying a request
    public const int MaxDelayInMilliseconds = 60_000;
    public const int RateLimitDelayInMilliseconds = 30_000;
    /// <summary>
    /// With MaxRetries at 1, RetrySiteProfileTaskAsync re-queues an issue only while its Retried
    /// count is 0. A batch item therefore gets at most two attempts: the first one and a single
    /// retry.
    /// </summary>
    public const int MaxRetries = 1;

    // High priority tasks appear first in the queue (used for retries)
    public const int HighPriority = 100;
    /// <summary>
    /// Retries are enqueued with HighPriority and first attempts with NormalPriority. A retried
    /// issue is therefore taken before the remaining untried issues of the same site profile.
    /// </summary>
    public const int NormalPriority = 1000;

    /// <summary>
    /// These status numbers are written into TextGenerationLog.Status on insert and compared
    /// against the stored and live status models in GetStatusesAsync.
    /// </summary>
    private const int QueuedStatus = 1;
    private const int ProcessingStatus = 2;
    private const int CompletedStatus = 4;
    /// <summary>
    /// Every log row inserted by this class carries this log type.
    /// </summary>
    private const int SiteProfileLogType = 0;

    /// <summary>
    /// Set on first access through Logger and reused after that.
    /// </summary>
    private ILogger? _logger;

    private ILogger Logger => _logger ??= LogManager.GetLogger(typeof(TextGenerator));

    /// <summary>
    /// The single key used in _globalWorkers, so at most one drain loop exists at a time.
    /// </summary>
    private static readonly Guid _globalWorkerKey = new("D9E627E1-5D3E-4BD7-BA47-424B47E74E05");

    /// <summary>
    /// FIFO of site profile tasks waiting for the loop. A site profile is enqueued only by the
    /// caller that first adds it to _siteProfileTasks.
    /// </summary>
    private static readonly ConcurrentQueue<SiteProfileTask> _siteProfileQueue = [];

    /// <summary>
    /// Live site profile tasks by site profile id. Enqueueing looks a task up here to add more
    /// issues, Stop removes and cancels it, and GetStatusesAsync reads its counters. The loop
    /// removes the entry when it finishes or skips the task, and StartAsync clears the whole
    /// dictionary when the loop exits.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, SiteProfileTask> _siteProfileTasks = [];

    /// <summary>
    /// The Lazy wrapper with ExecutionAndPublication makes concurrent StartAsync callers await the
    /// same loop instead of starting a second one.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, Lazy<Task>> _globalWorkers = [];

    /// <summary>
    /// In-flight direct requests. When deduplication is on, the key is the issue id, so concurrent
    /// callers for one issue await a single request.
    /// </summary>
    private static readonly ConcurrentDictionary<Guid, Lazy<Task<SuggestTextModel>>> _contentIssueWorkers = [];

    /// <summary>
    /// Issue types missing from this map make GetAiInstructionType throw NotSupportedException. The
    /// Translate instruction is never looked up here; it replaces SuggestMetaTitle later when a
    /// main-language source exists.
    /// </summary>
    private static readonly Dictionary<ContentIssueType, AiInstructionType> _aiInstructionTypeMap = new()
    {
        { ContentIssueType.AltText, AiInstructionType.SuggestAltText },
        { ContentIssueType.MetaTitle, AiInstructionType.SuggestMetaTitle },
        { ContentIssueType.MetaDescription, AiInstructionType.SuggestMetaDescription },
        { ContentIssueType.Faq, AiInstructionType.SuggestFaqs }
    };

    /// <summary>
    /// Runs one request immediately, outside the batch queues, and never throws. Any exception is
    /// logged, saved as the issue's error message and returned in ErrorMessage.
    /// </summary>
    public async Task<SuggestTextModel> SuggestTextForContentIssueAsync(ContentIssue contentIssue, bool skipIfAlreadyGeneratedByAi, bool saveSuggestedText, bool shouldPublish, bool isInteractive, bool deduplicate, AdditionalParameters additionalParameters, CancellationToken cancellationToken)
    {
        // With deduplicate, the issue id is the key, so a second concurrent call finds the first
        // caller's task and awaits the same result. Without it, a fresh Guid gives each call its
        // own request.
        var guid = deduplicate ? contentIssue.Id : Guid.NewGuid();
        try
        {
            // Returns the stored suggestion without calling the service. IsSuggestedFromService
            // false tells the caller that nothing new was generated.
            if (skipIfAlreadyGeneratedByAi && IsGeneratedByAi(contentIssue))
            {
                return new()
                {
                    IsSuggestedFromService = false,
                    SuggestedText = contentIssue.SuggestedText ?? string.Empty
                };
            }

            // CreateSuggestionTask returns an unstarted Lazy. Only the Lazy that ends up in the
            // dictionary is started by .Value, so a losing one never sends a request. No principal
            // is passed here, unlike the batch route, which uses the principal captured when the
            // batch was created.
            var contentIssueWorker = CreateSuggestionTask(contentIssue, saveSuggestedText, shouldPublish, isInteractive, additionalParameters, PrincipalHelpers.GetEmailOrUsername(null), null, cancellationToken);
            return await _contentIssueWorkers.GetOrAdd(guid, contentIssueWorker).Value;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
            await SaveErrorMessageAsync(contentIssue.Id, ex.Message);
            return new()
            {
                ErrorMessage = ex.Message
            };
        }
        finally
        {
            // Removing the key after completion or failure means a later call starts a fresh
            // request instead of reusing a finished result.
            _contentIssueWorkers.TryRemove(guid, out _);
        }
    }

    /// <summary>
    /// Adds issues to a site profile's batch and creates and queues the batch on first use.
    /// SaveSuggestedText, SkipIfAlreadyGeneratedByAi and the principal are stored on the batch only
    /// at creation, so later calls for the same site profile keep the first call's batch-level
    /// values. The per-issue request still uses the values passed in each call.
    /// </summary>
    public async Task EnqueueSiteProfileTaskAsync(SiteProfile siteProfile, IEnumerable<ContentIssue> contentIssues, bool skipIfAlreadyGeneratedByAi, bool saveSuggestedText, bool shouldPublish, bool isInteractive, int retried = 0, int delayInMilliseconds = 0, int priority = NormalPriority)
    {
        if (!_siteProfileTasks.TryGetValue(siteProfile.Id, out var siteProfileTask))
        {
            // The principal of the current request is captured so the background loop later checks
            // permissions and publishes as the user who enqueued.
            var principal = principalAccessor.Principal;
            siteProfileTask = new(siteProfile)
            {
                SaveSuggestedText = saveSuggestedText,
                SkipIfAlreadyGeneratedByAi = skipIfAlreadyGeneratedByAi,
                Principal = principal,
                UserEmailOrUsername = PrincipalHelpers.GetEmailOrUsername(principal)
            };
            // GetOrAdd decides between racing callers. Only the caller whose task was added
            // enqueues it, so each site profile sits in _siteProfileQueue once, and a losing
            // caller adds its issues to the winner's task.
            var storedTask = _siteProfileTasks.GetOrAdd(siteProfile.Id, siteProfileTask);
            if (storedTask == siteProfileTask)
            {
                _siteProfileQueue.Enqueue(siteProfileTask);
            }

            siteProfileTask = storedTask;
        }

        // Issue types in the metadata category are generated only when their current field is
        // empty. Other types skip that lookup.
        var metadataContentIssues = SiteProfileCategoryExtensions.ToContentIssueTypes(SiteProfileCategory.Metadata);

        foreach (var contentIssue in contentIssues)
        {
            await EnqueueContentIssueTaskAsync(
                siteProfileTask, contentIssue,
                skipIfAlreadyGeneratedByAi, saveSuggestedText, shouldPublish, isInteractive,
                skipIfNotEmpty: metadataContentIssues.Any(x => (int)x == contentIssue.ContentIssueType),
                retried, delayInMilliseconds, priority);
        }
    }

    /// <summary>
    /// Checks run from cheapest to costliest: the AI-generated flag, registration in this batch,
    /// alt-text validation, then loading the owner content's current text. An issue that passes all
    /// of them is registered with its retry data, and its unstarted request is queued at the given
    /// priority.
    /// </summary>
    public async Task EnqueueContentIssueTaskAsync(SiteProfileTask siteProfileTask, ContentIssue contentIssue, bool skipIfAlreadyGeneratedByAi, bool saveSuggestedText, bool shouldPublish, bool isInteractive, bool skipIfNotEmpty, int retried = 0, int delayInMilliseconds = 0, int priority = NormalPriority)
    {
        if (skipIfAlreadyGeneratedByAi && IsGeneratedByAi(contentIssue))
        {
            // Need to check if it is already generated before the task is enqueued
            return;
        }

        // Each issue is registered at most once per batch run. RetrySiteProfileTaskAsync removes
        // the entry before re-enqueueing, which is what lets a retry pass this check.
        if (siteProfileTask.ContentIssueTaskStatuses.ContainsKey(contentIssue.Id))
        {
            return;
        }

        // Skip an alt text issue that already has valid alt text on the content — just mark it as resolved
        if (skipIfAlreadyGeneratedByAi && retried <= 0 && await TrySkipExistingAltTextAsync(contentIssue))
        {
            // This alt-text check runs only on first attempts with skipping enabled. A retry never
            // re-validates existing alt text.
            return;
        }

        if (skipIfNotEmpty)
        {
            // An issue whose owner content cannot be found is dropped silently and never counted
            // in the batch totals.
            if (!contentIssueContentLoader.TryGetOwnerContent(contentIssue, out var ownerContent))
            {
                // Does not exist
                return;
            }

            var currentText = contentIssueContentLoader.GetCurrentText(contentIssue, ownerContent);
            // Whitespace-only text counts as empty, so a field holding only spaces still gets
            // generated.
            if (!string.IsNullOrWhiteSpace(currentText))
            {
                // Already has text, do not generate a new one
                return;
            }
        }

        // The status carries the retry count and the delay the loop waits before running this
        // item.
        var contentIssueTaskStatus = new ContentIssueTaskStatus(contentIssue)
        {
            SaveSuggestedText = saveSuggestedText,
            Retried = retried,
            DelayInMilliseconds = delayInMilliseconds
        };

        // This second check on the same dictionary keeps a duplicate out if two enqueues pass the
        // ContainsKey check at the same time.
        if (siteProfileTask.ContentIssueTaskStatuses.TryAdd(contentIssue.Id, contentIssueTaskStatus))
        {
            // Batch requests use the batch's principal, user name and cancellation token, with
            // empty additional parameters.
            var contentIssueWorker = CreateSuggestionTask(contentIssue, saveSuggestedText, shouldPublish, isInteractive, [], siteProfileTask.UserEmailOrUsername, siteProfileTask.Principal, siteProfileTask.CancellationToken);
            var contentIssueTask = new ContentIssueTask(contentIssue, contentIssueWorker);
            siteProfileTask.ContentIssueQueue.Enqueue(contentIssueTask, priority);
            // Totals grow only on first attempts, so a retried issue counts once in TotalItems.
            // For a retry, RetrySiteProfileTaskAsync has already added the issue back to
            // TotalUnprocessed. Example with 3 issues where one fails once: unprocessed 3, 2 after
            // the first dequeue, 3 after the retry, then 2, 1 and 0.
            if (retried <= 0)
            {
                siteProfileTask.Status.TotalItems++;
                siteProfileTask.Status.TotalUnprocessed++;
            }
        }
    }

    /// <summary>
    /// After removal, a later enqueue for the same site profile creates a new task. The loop still
    /// holds the cancelled task, sees the cancellation, skips its remaining items and logs the run
    /// as Cancelled.
    /// </summary>
    public void Stop(SiteProfile siteProfile)
    {
        if (_siteProfileTasks.TryRemove(siteProfile.Id, out var task))
        {
            task.CancellationTokenSource.Cancel();
        }
    }

    /// <summary>
    /// All callers await the same loop. Retries made inside the loop use the shouldPublish and
    /// isInteractive values captured by whichever caller's lambda created the stored Lazy. First
    /// attempts use the values given at enqueue time.
    /// </summary>
    public async Task StartAsync(bool shouldPublish, bool isInteractive)
    {
        try
        {
            await _globalWorkers.GetOrAdd(_globalWorkerKey, _ => new(async () =>
            {
                Exception? exception = null;
                // Once a stop-type HTTP status is seen, this flag stays set for the rest of the
                // loop. Every remaining item and site profile is then drained without sending
                // requests.
                var shouldStopGenerating = false;

                // Site profiles enqueued while the loop runs are picked up here, as long as they
                // arrive before the final TryDequeue finds the queue empty.
                while (_siteProfileQueue.TryDequeue(out var siteProfileTask))
                {
                    // A stopped or cancelled site profile is dropped before any log row is
                    // written.
                    if (shouldStopGenerating || siteProfileTask.CancellationToken.IsCancellationRequested)
                    {
                        _siteProfileTasks.TryRemove(siteProfileTask.SiteProfile.Id, out var _);
                        continue;
                    }

                    // Status.Reset receives the number of issues registered at the moment the task
                    // is dequeued.
                    siteProfileTask.Status.Reset(siteProfileTask.ContentIssueTaskStatuses.Count);

                    // The row is inserted with Processing status before any work starts, so the
                    // run is visible from stored logs. Its counters and status are updated once
                    // the queue is empty.
                    var textGenerationLog = await InsertNewTextGenerationLogAsync(siteProfileTask);

                    // Retries enqueued during this loop land in the same queue, so this inner loop
                    // also picks them up.
                    while (siteProfileTask.ContentIssueQueue.TryDequeue(out var contentIssueTask, out var _))
                    {
                        // After a stop or cancellation, items are still dequeued but skipped. This
                        // empties the queue so the task reaches its final log update.
                        // TotalUnprocessed is not decremented for skipped items, so the stored
                        // count shows how many were left.
                        if (shouldStopGenerating || siteProfileTask.CancellationToken.IsCancellationRequested)
                        {
                            continue;
                        }

                        // The item leaves the unprocessed count before its attempt. Its outcome
                        // then raises TotalSucceeded or TotalFailed, or the retry adds it back to
                        // unprocessed.
                        siteProfileTask.Status.TotalUnprocessed--;

                        var contentIssue = contentIssueTask.ContentIssue;
                        if (siteProfileTask.ContentIssueTaskStatuses.TryGetValue(contentIssue.Id, out var contentIssueTaskStatus))
                        {
                            if (contentIssueTaskStatus is not null)
                            {
                                // Only retries wait before running, and only when the delay is
                                // positive and below MaxDelayInMilliseconds. Example: a retry
                                // after an exception carries 30000 and waits 30 seconds.
                                if (contentIssueTaskStatus.Retried > 0)
                                {
                                    if (contentIssueTaskStatus.DelayInMilliseconds > 0 && contentIssueTaskStatus.DelayInMilliseconds < MaxDelayInMilliseconds)
                                    {
                                        // Delay, then start
                                        await Task.Delay(contentIssueTaskStatus.DelayInMilliseconds);
                                    }
                                }
                            }
                        }

                        // GetStatusesAsync shows this object as the item in progress. It is
                        // created once per batch run and afterwards only its ContentIssue is
                        // swapped. The object is set back to null when the queue empties.
                        if (siteProfileTask.CurrentContentIssueTaskStatus is null)
                        {
                            siteProfileTask.CurrentContentIssueTaskStatus = new(contentIssue)
                            {
                                SaveSuggestedText = siteProfileTask.SaveSuggestedText,
                                Retried = contentIssueTaskStatus?.Retried ?? 0
                            };
                        }
                        else
                        {
                            siteProfileTask.CurrentContentIssueTaskStatus.ContentIssue = contentIssue;
                        }

                        try
                        {
                            // Reading .Value is what starts the request, so batch requests run one
                            // at a time in queue order rather than when they are enqueued.
                            var suggestTextModel = await contentIssueTask.Task.Value;
                            if (!string.IsNullOrEmpty(suggestTextModel.ErrorMessage))
                            {
                                // Statuses 401, 402 and 403 stop the whole loop. The
                                // LicenseException is caught just below and handled by the stop
                                // branch: no retry, and its message is appended to the log text.
                                shouldStopGenerating = ShouldStopTextGeneration(suggestTextModel.HttpStatusCode);
                                if (shouldStopGenerating)
                                {
                                    throw new LicenseException(suggestTextModel.ErrorMessage);
                                }

                                // A rate-limited item is retried only when the response says the
                                // user has publish permission and carries rate-limit data. The
                                // delay is ResetTokens when positive, otherwise 30000, and it is
                                // capped at 60000. Examples: 12000 gives 12000, 0 gives 30000,
                                // 90000 gives 60000.
                                if (suggestTextModel is not null and { IsRateLimitReached: true, RateLimit: not null, HasPublishPermission: true })
                                {
                                    var delayInMilliseconds = (int)Math.Min(suggestTextModel.RateLimit.ResetTokens > 0 ? suggestTextModel.RateLimit.ResetTokens : RateLimitDelayInMilliseconds, MaxDelayInMilliseconds);

                                    // The loop continues whatever the retry returns. When no retry
                                    // is left, RetrySiteProfileTaskAsync has already counted the
                                    // item as failed and stored the message.
                                    await RetrySiteProfileTaskAsync(siteProfileTask, contentIssue, suggestTextModel.ErrorMessage ?? localizationService.Translate(() => LocalizationResources.TextGenerator.RateLimitReach), delayInMilliseconds, shouldPublish, isInteractive);
                                    continue;
                                }

                                // Any other error counts as a failure with no retry, and its
                                // message goes into the run's error list.
                                siteProfileTask.Status.ErrorMessages.Add(suggestTextModel.ErrorMessage);
                                siteProfileTask.Status.TotalFailed++;
                            }
                            else
                            {
                                siteProfileTask.Status.TotalSucceeded++;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is only recorded here, so the retry below runs outside
                            // the try block.
                            exception = ex;
                        }

                        if (exception is not null)
                        {
                            // Exceptions, including the LicenseException above, get one retry
                            // after RateLimitDelayInMilliseconds. When generation must stop, or
                            // the retry is refused, the message is appended to the log text
                            // instead.
                            Logger.Log(Level.Critical, exception.Message, exception);

                            // Give back to queue, for the next worker
                            if (shouldStopGenerating || !await RetrySiteProfileTaskAsync(siteProfileTask, contentIssue, exception.Message, RateLimitDelayInMilliseconds, shouldPublish, isInteractive))
                            {
                                textGenerationLog.Text = (textGenerationLog.Text ?? string.Empty) + exception.Message;
                            }

                            // Reset so the next item does not handle this item's exception again.
                            exception = null;
                        }
                    }

                    // No more items in queue
                    // We got to the last one, so we can reset
                    siteProfileTask.ContentIssueTaskStatuses.Clear();
                    // Clearing the registered ids and the current item lets the same issues be
                    // enqueued again in a later run. GetStatusesAsync then sees no item in
                    // progress.
                    siteProfileTask.CurrentContentIssueTaskStatus = null;

                    // Ended is set before the log update, so Duration is measured up to this
                    // point.
                    siteProfileTask.Status.Ended = DateTime.UtcNow;

                    // Removing the task first makes GetStatusesAsync switch to the stored log for
                    // this site profile.
                    _siteProfileTasks.TryRemove(siteProfileTask.SiteProfile.Id, out var _);
                    if (siteProfileTask.CancellationToken.IsCancellationRequested)
                    {
                        await UpdateTextGenerationLogAsync(textGenerationLog, siteProfileTask, TextGenerationStatus.Cancelled);
                    }
                    else
                    {
                        await UpdateTextGenerationLogAsync(textGenerationLog, siteProfileTask, TextGenerationStatus.Completed);
                    }
                }
            }, LazyThreadSafetyMode.ExecutionAndPublication)).Value;
        }
        finally
        {
            // Runs whether the loop finished or threw. Freeing the worker slot lets the next
            // StartAsync start a new loop, and every site profile task is forgotten.
            _globalWorkers.TryRemove(_globalWorkerKey, out _);
            _siteProfileTasks.Clear();
        }
    }

    /// <summary>
    /// A log whose site profile still has a live task is reported from the live counters and
    /// current item. Other logs are reported from their stored totals if they have a start time.
    /// Counts from several site profiles in the same language are added together.
    /// </summary>
    public async Task<Dictionary<string, TextGeneratorStatusModel>> GetStatusesAsync(Guid? siteDefinitionId, params SiteProfileCategory[] categories)
    {
        Dictionary<string, TextGeneratorStatusModel> statuses = [];

        foreach (var textGenerationLog in await textGenerationLogRepository.ProjectManyTextGenerationLogsAsync(siteDefinitionId, categories))
        {
            if (_siteProfileTasks.TryGetValue(textGenerationLog.SiteProfileId, out var siteProfileTask))
            {
                if (!statuses.TryGetValue(siteProfileTask.SiteProfile.Language, out var statusModel))
                {
                    statusModel = new();
                    statuses.Add(textGenerationLog.Language, statusModel);
                }

                // A current item means this language is processing. Since only one item runs at a
                // time, every other model's processing mark and content are cleared back to Queued
                // first.
                var contentIssueTaskStatus = siteProfileTask.CurrentContentIssueTaskStatus;
                if (contentIssueTaskStatus is not null)
                {
                    // Only one content issue can have Processing status, so it is safe to reset the status of all models
                    foreach (var model in statuses.Values)
                    {
                        model.ProcessingContent = null;
                        if (model.Status == ProcessingStatus)
                        {
                            model.Status = QueuedStatus;
                        }
                    }

                    statusModel.Status = ProcessingStatus;

                    try
                    {
                        // Loads the name and URL shown for the item in progress. Missing owner
                        // content adds an error message instead of a processing entry.
                        if (contentIssueContentLoader.TryGetOwnerContent(contentIssueTaskStatus.ContentIssue, out var ownerContent))
                        {
                            var sourceContentData = await contentIssueContentLoader.GetSourceContentDataAsync(ownerContent, contentIssueTaskStatus.ContentIssue);
                            ProcessingContentModel processingContentModel = new()
                            {
                                ContentIssueId = sourceContentData.ContentIssueId,
                                Name = sourceContentData.Name,
                                Url = sourceContentData.Url,
                                Retried = contentIssueTaskStatus.Retried,
                            };
                            statusModel.ProcessingContent = processingContentModel;
                        }
                        else
                        {
                            statusModel.ErrorMessages.Add(string.Format(localizationService.Translate(() => LocalizationResources.ContentIssue.ContentHasThisIdNotFound), contentIssueTaskStatus.ContentIssue.OwnerContentId));
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while loading display data does not fail the status call. The
                        // item is shown with only its retry count, and the exception message is
                        // added.
                        var processingContentModel = new ProcessingContentModel
                        {
                            Retried = contentIssueTaskStatus.Retried,
                        };

                        statusModel.ProcessingContent = processingContentModel;
                        statusModel.ErrorMessages.Add(ex.Message);
                    }
                }
                else
                {
                    // With no current item, the language is shown as Queued unless another site
                    // profile already marked it as processing.
                    if (statusModel.Status != ProcessingStatus)
                    {
                        // Currently not processing, so set the status to Queued
                        // To display the correct Status in the UI
                        statusModel.Status = QueuedStatus;
                    }
                }

                statusModel.TotalItems += siteProfileTask.Status.TotalItems;
                statusModel.TotalUnprocessed += siteProfileTask.Status.TotalUnprocessed;
                statusModel.TotalFailed += siteProfileTask.Status.TotalFailed;
                statusModel.TotalSucceeded += siteProfileTask.Status.TotalSucceeded;
                // Keeps the earliest start time among processing site profiles. Example: starts at
                // 10:05 and 10:02 give 10:02.
                if (statusModel.Status == ProcessingStatus)
                {
                    if (siteProfileTask.Status.Started is not null)
                    {
                        if (statusModel.Started is null || statusModel.Started > siteProfileTask.Status.Started)
                        {
                            // Started is not set or is larger
                            // Use the one from this site profile task
                            statusModel.Started = siteProfileTask.Status.Started;
                        }
                    }
                }

                if (siteProfileTask.Status.ErrorMessages.Count > 0)
                {
                    // The model's list is replaced by a copy of this task's list rather than merged
                    // with it, so later logs of this language never add to the live task's list.
                    statusModel.ErrorMessages = [.. siteProfileTask.Status.ErrorMessages];
                }
            }
            else
            {
                // Logs without a start time add nothing to the statuses.
                if (textGenerationLog.Started is not null)
                {
                    if (!statuses.TryGetValue(textGenerationLog.Language, out var statusModel))
                    {
                        statusModel = new();
                        statuses.Add(textGenerationLog.Language, statusModel);
                    }

                    statusModel.TotalItems += textGenerationLog.TotalItems ?? 0;
                    statusModel.TotalUnprocessed += textGenerationLog.TotalUnprocessed ?? 0;
                    statusModel.TotalFailed += textGenerationLog.TotalFailed ?? 0;
                    statusModel.TotalSucceeded += textGenerationLog.TotalSucceeded ?? 0;
                    // The most recent log decides the status and start time. Example: a Completed
                    // log started at 09:00 followed by a Processing log started at 10:00 gives
                    // Processing and 10:00.
                    if (statusModel.Started is null || statusModel.Started < textGenerationLog.Started)
                    {
                        // The new log is more recent
                        statusModel.Status = textGenerationLog.Status;
                        statusModel.Started = textGenerationLog.Started;
                    }

                    // ProcessingContent is set only for live tasks, so a stored Processing log
                    // with no live task is reported as Completed.
                    if (statusModel?.Status == ProcessingStatus)
                    {
                        if (statusModel.ProcessingContent == null)
                        {
                            // No processing content, too, so set status to Completed
                            // More than one process can be running the same Site Profile, which can result in an in-process existing in the database
                            statusModel.Status = CompletedStatus;
                        }
                    }

                    if (!string.IsNullOrEmpty(textGenerationLog.Text))
                    {
                        // UpdateTextGenerationLogAsync stores error messages joined with '\n', so
                        // they are split back into a list here, dropping empty entries.
                        statusModel.ErrorMessages.AddRange(textGenerationLog.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries));
                    }
                }
            }
        }

        return statuses;
    }

    /// <summary>
    /// Snapshots the current counters into a new row. Started falls back to the current time when
    /// the task has none. The same object later goes to UpdateTextGenerationLogAsync, which updates
    /// the row by its Id.
    /// </summary>
    private async Task<TextGenerationLog> InsertNewTextGenerationLogAsync(SiteProfileTask siteProfileTask)
    {
        TextGenerationLog textGenerationLog = new()
        {
            TotalItems = siteProfileTask.Status.TotalItems,
            TotalUnprocessed = siteProfileTask.Status.TotalUnprocessed,
            TotalFailed = siteProfileTask.Status.TotalFailed,
            TotalSucceeded = siteProfileTask.Status.TotalSucceeded,
            Started = siteProfileTask.Status.Started ?? DateTimeOffset.Now,
            Status = ProcessingStatus,
            LogType = SiteProfileLogType,
            SiteProfileId = siteProfileTask.SiteProfile.Id,
        };

        await textGenerationLogRepository.InsertAsync(textGenerationLog, true, cancellationToken: default);
        return textGenerationLog;
    }

    private async Task UpdateTextGenerationLogAsync(TextGenerationLog textGenerationLog, SiteProfileTask siteProfileTask, TextGenerationStatus textGenerationStatus)
    {
        var status = siteProfileTask.Status;
        // Duration is the whole number of seconds between Ended and Started. Example: 10:00:00 to
        // 10:02:30.9 gives 150.
        var ended = status.Ended ?? DateTimeOffset.Now;

        // When the run collected any error messages, their newline-joined text replaces the log
        // Text. Otherwise the text appended by the loop is kept.
        var fieldValues = new Dictionary<string, object?>
        {
            { nameof(TextGenerationLog.TotalItems), status.TotalItems },
            { nameof(TextGenerationLog.TotalUnprocessed), status.TotalUnprocessed },
            { nameof(TextGenerationLog.TotalFailed), status.TotalFailed },
            { nameof(TextGenerationLog.TotalSucceeded), status.TotalSucceeded },
            { nameof(TextGenerationLog.Duration), (long)(ended - (status.Started ?? DateTimeOffset.Now)).TotalSeconds },
            { nameof(TextGenerationLog.Text), status.ErrorMessages.Count > 0 ? string.Join("\n", status.ErrorMessages) : textGenerationLog.Text },
            { nameof(TextGenerationLog.Status), (int)textGenerationStatus }
        };

        await textGenerationLogRepository.UpdateByIdAsync(textGenerationLog.Id, fieldValues, cancellationToken: default);
    }

    /// <summary>
    /// Returns true only when the issue was re-queued. It returns false when the issue is not
    /// registered, or when the removal fails. It also returns false when no retry is left; in that
    /// case the failure is counted, the message stored and Retried reset to 0.
    /// </summary>
    private async Task<bool> RetrySiteProfileTaskAsync(SiteProfileTask siteProfileTask, ContentIssue contentIssue, string message, int delayInMilliseconds, bool shouldPublish, bool isInteractive)
    {
        if (siteProfileTask.ContentIssueTaskStatuses.TryGetValue(contentIssue.Id, out var contentIssueTaskStatus))
        {
            if (contentIssueTaskStatus.Retried < MaxRetries)
            {
                // Retried is raised on the existing status, and the re-enqueue creates a new
                // status carrying this value.
                contentIssueTaskStatus.Retried++;

                if (siteProfileTask.ContentIssueTaskStatuses.TryRemove(contentIssue.Id, out _))
                {
                    // This balances the decrement made when the item was dequeued, because
                    // EnqueueContentIssueTaskAsync does not count retries.
                    siteProfileTask.Status.TotalUnprocessed++;
                    // skipIfNotEmpty false and a Retried above 0 let the retry skip both the
                    // current-text and the alt-text checks.
                    await EnqueueContentIssueTaskAsync(siteProfileTask, contentIssue, siteProfileTask.SkipIfAlreadyGeneratedByAi, contentIssueTaskStatus.SaveSuggestedText, shouldPublish, isInteractive, skipIfNotEmpty: false, contentIssueTaskStatus.Retried, delayInMilliseconds, priority: HighPriority);
                    return true; // Retrying
                }
            }
            else
            {
                // No more retries
                siteProfileTask.Status.TotalFailed++;
                siteProfileTask.Status.ErrorMessages.Add(message);
                contentIssueTaskStatus.Retried = 0;
            }
        }

        return false;
    }

    /// <summary>
    /// Holds the work behind every lazy request: owner content and permission checks, choice of
    /// instruction, prompt building, the service call, then saving the result or the error on the
    /// issue. Failures inside the main try come back as a SuggestTextModel with ErrorMessage
    /// instead of an exception.
    /// </summary>
    private async Task<SuggestTextModel> SuggestTextRequestAsync(ContentIssue contentIssue, bool saveSuggestedText, bool shouldPublish, bool isInteractive, AdditionalParameters additionalParameters, string userEmailOrUsername, IPrincipal principal, CancellationToken cancellationToken)
    {
        if (!contentIssueContentLoader.TryGetOwnerContent(contentIssue, out var ownerContent))
        {
            // HasPublishPermission false keeps the batch loop from treating this error as a rate
            // limit to retry.
            return new()
            {
                IsSuggestedFromService = true,
                ErrorMessage = string.Format(localizationService.Translate(() => LocalizationResources.ContentIssue.ContentHasThisIdNotFound), contentIssue.OwnerContentId),
                HasPublishPermission = false
            };
        }

        // Unlike later errors, this permission message is returned with its prefix but not written
        // to the issue.
        if (!permissionEvaluator.HasPermission(ownerContent, principal))
        {
            var errorMessage = localizationService.Translate(() => LocalizationResources.TextSuggestion.CannotGenerate) + " " + localizationService.Translate(() => LocalizationResources.ContentIssue.NoPublishPermission);

            return new()
            {
                IsSuggestedFromService = true,
                ErrorMessage = await ProcessErrorMessageAsync(ownerContent, contentIssue, errorMessage),
                HasPublishPermission = false
            };
        }

        try
        {
            var ownerContentCultureInfo = CultureHelpers.GetCultureInfo(contentIssue.OwnerContentLanguage);

            // First, determine the instruction type without loading translation data (avoid unnecessary I/O)
            var contentIssueType = (ContentIssueType)contentIssue.ContentIssueType;
            var instructionType = GetAiInstructionType(contentIssueType);
            string? sourceTextFromMainLanguage = null;

            // A meta title in a language other than the main one is translated from the main
            // language's text when such text exists. Otherwise it is generated from scratch.
            if (instructionType == AiInstructionType.SuggestMetaTitle && contentIssue.OwnerContentLanguage != contentIssue.MainLanguage)
            {
                sourceTextFromMainLanguage = await GetSourceTextFromMainLanguage(contentIssue);

                // If source text from the main language exists, use the translate prompt
                if (!string.IsNullOrWhiteSpace(sourceTextFromMainLanguage))
                {
                    instructionType = AiInstructionType.Translate;
                }
            }

            var aiRequestModel = await requestModelBuilder.BuildAiRequestModelAsync(instructionType, ownerContent, contentIssue, ownerContentCultureInfo, sourceTextFromMainLanguage, additionalParameters, isInteractive);

            // Build prompt context and set user information
            var promptContext = promptContextBuilder.BuildPromptContext(aiRequestModel);
            // The user name is set after the context is built and is not part of the request
            // model.
            promptContext.UserEmailOrUsername = userEmailOrUsername;

            // For FAQ prompt types GenerateNew and RegenerateAll, empty source content returns an
            // error without calling the service.
            if (string.IsNullOrWhiteSpace(promptContext.Content) && instructionType != Data.Types.AiInstructionType.SuggestAltText &&
                instructionType == Data.Types.AiInstructionType.SuggestFaqs &&
                additionalParameters.TryGetValue("FaqGenerationPromptType", out var val) &&
                val is Data.Types.FaqGenerationPromptType ft && (ft == Data.Types.FaqGenerationPromptType.GenerateNew || ft == Data.Types.FaqGenerationPromptType.RegenerateAll))
            {
                // A comma in SourcePropertyName means several source properties, so the plural
                // message is chosen and formatted with the whole name list.
                var errorMessage = contentIssue.SourcePropertyName.Contains(',') ? localizationService.Translate(() => LocalizationResources.TextGenerator.SourcePropertiesAreEmpty) : localizationService.Translate(() => LocalizationResources.TextGenerator.SourcePropertyIsEmpty);

                return new()
                {
                    IsSuggestedFromService = true,
                    ErrorMessage = await ProcessErrorMessageAsync(ownerContent, contentIssue, string.Format(errorMessage, contentIssue.SourcePropertyName)),
                    HasPublishPermission = true
                };
            }

            var response = await textSuggestionService.SuggestTextAsync(promptContext, cancellationToken);

            // ProcessErrorMessageAsync returns null for a null message, so a successful response
            // keeps ErrorMessage null. FAQ text is kept as returned, while other types go through
            // StringHelpers.Trim with line breaks, spaces, periods and quotes. Only HTTP 429 marks
            // the rate limit as reached.
            var result = new SuggestTextModel
            {
                IsSuggestedFromService = true,
                ErrorMessage = await ProcessErrorMessageAsync(ownerContent, contentIssue, response.ErrorMessage!),
                ErrorCode = response.ErrorCode,
                SuggestedText = contentIssueType == ContentIssueType.Faq ? response.Text : StringHelpers.Trim(response.Text, ['\r', '\n', ' ', '.', '\"', '\'']),
                HttpStatusCode = response.HttpStatusCode,
                HasPublishPermission = true,
                RateLimit = response.RateLimit,
                IsRateLimitReached = response.HttpStatusCode == HttpStatusCode.TooManyRequests
            };

            if (string.IsNullOrEmpty(result.ErrorMessage))
            {
                // The suggestion is saved only when there is no error, the text is not empty,
                // saving was requested and the type is not CoreWebVitals.
                if (saveSuggestedText && !string.IsNullOrEmpty(result.SuggestedText))
                {
                    if (contentIssue.ContentIssueType != (int)ContentIssueType.CoreWebVitals)
                    {
                        // Translations record the main language and its source text. Other
                        // generations store neither.
                        var generationType = (GenerationType)(instructionType == AiInstructionType.Translate ? ContentIssueGenerationType.Translation : ContentIssueGenerationType.Ai);
                        var translatedFromLanguage = instructionType == AiInstructionType.Translate ? contentIssue.MainLanguage : null;
                        var translatedFromText = instructionType == AiInstructionType.Translate ? sourceTextFromMainLanguage : null;

                        await SaveSuggestedTextAsync(contentIssue, result, generationType, shouldPublish, principal, translatedFromLanguage, translatedFromText);
                    }
                }
            }
            else
            {
                // The prefixed error is stored on the issue with Error severity.
                await SaveErrorMessageAsync(contentIssue.Id, result.ErrorMessage);
            }

            return result;
        }
        catch (Exception ex)
        {
            // Exceptions from saving or publishing end here as well. The returned model sets no
            // rate-limit fields, so the batch loop counts it as a plain failure.
            var errorMessage = await ProcessErrorMessageAsync(ownerContent, contentIssue, ex.Message);
            await SaveErrorMessageAsync(contentIssue.Id, errorMessage);
            return new()
            {
                ErrorMessage = errorMessage
            };
        }
    }

    /// <summary>
    /// Without a provider name, the main-language text is the suggested text of a similar content
    /// issue found by the repository. With a provider, the resolved service reads the current text
    /// using SourceContent parsed as a Guid. The result is null when no service resolves or
    /// SourceContent is not a Guid.
    /// </summary>
    private async Task<string?> GetSourceTextFromMainLanguage(ContentIssue contentIssue)
    {
        if (string.IsNullOrEmpty(contentIssue.ProviderName))
        {
            var similarIssue = await contentIssueRepository.FindSimilarContentIssueAsync(contentIssue);
            return similarIssue?.SuggestedText;
        }
        else
        {
            var service = externalMetadataServiceResolver.Resolve(contentIssue.ProviderName);
            if (service == null)
            {
                return null;
            }

            return Guid.TryParse(contentIssue.SourceContent ?? string.Empty, out var contentIssueId) ?
                service.GetCurrentText(contentIssueId, contentIssue.MainLanguage)
                : null;
        }
    }

    /// <summary>
    /// Returns "prefix: message". Any message starting with the localized rate-limit text is
    /// replaced by that text plus the localized try-again text, so callers always see one wording.
    /// </summary>
    private async Task<string> ProcessErrorMessageAsync(IContent ownerContent, ContentIssue contentIssue, string errorMessage, string? prefix = null)
    {
        if (errorMessage is null)
        {
            return errorMessage!;
        }

        prefix ??= await BuildErrorMessagePrefixAsync(ownerContent, contentIssue);

        if (errorMessage.StartsWith(localizationService.Translate(() => LocalizationResources.TextGenerator.RateLimitReach), StringComparison.OrdinalIgnoreCase))
        {
            errorMessage = localizationService.Translate(() => LocalizationResources.TextGenerator.RateLimitReach) + ". " + localizationService.Translate(() => LocalizationResources.TextGenerator.PleaseTryAgain);
        }

        return $"{prefix}: {errorMessage}";
    }

    /// <summary>
    /// The prefix points editors to the source and owner content. If loading the source data
    /// throws, the prefix is built from SourceContent, parsed as a content reference when possible
    /// and otherwise used as it is.
    /// </summary>
    private async Task<string> BuildErrorMessagePrefixAsync(IContent ownerContent, ContentIssue contentIssue)
    {
        var ownerContentEditorialUrl = urlHelper.GetEditorialUrl(ownerContent.ContentLink, contentIssue.OwnerContentLanguage);
        try
        {
            var sourceContentData = await contentIssueContentLoader.GetSourceContentDataAsync(ownerContent, contentIssue);
            return BuildPrefixErrorMessage(sourceContentData.PublicUrl, sourceContentData.EditorialUrl ?? sourceContentData.PublicUrl, ownerContent.ContentLink.ID.ToString(), ownerContentEditorialUrl, (ContentIssueType)contentIssue.ContentIssueType);
        }
        catch
        {
            string sourceContentEditorialUrl;
            if (ContentReference.TryParse(contentIssue.SourceContent, out var sourceContentReference))
            {
                // The source was a content reference and we couldn't get the content, so we try to build its URL
                sourceContentEditorialUrl = urlHelper.GetEditorialUrl(sourceContentReference, contentIssue.OwnerContentLanguage);
            }
            else
            {
                // Unsupported source content reference (ex: a media custom metadata content item)
                sourceContentEditorialUrl = contentIssue.SourceContent;
            }

            return BuildPrefixErrorMessage(contentIssue.SourceContent, sourceContentEditorialUrl, ownerContent.ContentLink.ID.ToString(), ownerContentEditorialUrl, (ContentIssueType)contentIssue.ContentIssueType);
        }
    }

    private string BuildPrefixErrorMessage(string sourceContentId, string sourceContentUrl, string ownerContentId, string ownerContentEditorialUrl, ContentIssueType contentIssueType)
    {
        // Alt text uses its own template with the source URL and id followed by the owner's
        // editorial URL and id. Other types use a shared template with a localized type name.
        if (contentIssueType == ContentIssueType.AltText)
        {
            var message = localizationService.Translate(() => LocalizationResources.TextGenerator.ErrorOccurredForAltText);

            return string.Format(message, sourceContentUrl, sourceContentId, ownerContentEditorialUrl, ownerContentId);
        }
        else
        {
            var contentIssueTypeString = contentIssueType switch
            {
                ContentIssueType.MetaTitle => localizationService.Translate(() => LocalizationResources.TextGenerator.Title),
                ContentIssueType.MetaDescription => localizationService.Translate(() => LocalizationResources.TextGenerator.MetaDescription),
                ContentIssueType.Introduction => localizationService.Translate(() => LocalizationResources.TextGenerator.Introduction),
                ContentIssueType.Faq => localizationService.Translate(() => LocalizationResources.TextGenerator.Faq),
                ContentIssueType.AltText => localizationService.Translate(() => LocalizationResources.TextGenerator.AltText),

                _ => throw new NotSupportedException($"Content issue type {contentIssueType} is not supported.")
            };

            return string.Format(localizationService.Translate(() => LocalizationResources.TextGenerator.ErrorOccurred), contentIssueTypeString, ownerContentEditorialUrl, ownerContentId);
        }
    }

    /// <summary>
    /// Writes the suggestion and generation type and clears any earlier error message. It then
    /// reads the issue back and throws if no text was stored. When publishing, a message from the
    /// publisher means failure and is thrown too. SuggestTextRequestAsync catches both exceptions
    /// and stores them as the issue's error.
    /// </summary>
    private async Task SaveSuggestedTextAsync(ContentIssue contentIssue, SuggestTextModel model, GenerationType generationType, bool shouldPublish, IPrincipal principal, string? translatedFromLanguage, string? translatedFromText)
    {
        var text = model.SuggestedText;
        var fieldValues = new Dictionary<string, object?>
        {
            { nameof(ContentIssue.SuggestedText), text },
            { nameof(ContentIssue.GenerationType), (int)generationType },
            { nameof(ContentIssue.Message), null }
        };

        // The translation fields are added only when they have a value, so an ordinary generation
        // leaves any earlier translation fields as they are.
        if (!string.IsNullOrWhiteSpace(translatedFromLanguage))
        {
            fieldValues[nameof(ContentIssue.TranslatedFromLanguage)] = translatedFromLanguage;
        }

        if (!string.IsNullOrWhiteSpace(translatedFromText))
        {
            fieldValues[nameof(ContentIssue.TranslatedFromText)] = translatedFromText;
        }

        await contentIssueRepository.UpdateByIdAsync(contentIssue.Id, fieldValues, cancellationToken: default);
        var saved = await contentIssueRepository.GetByIdAsync(contentIssue.Id, cancellationToken: default);
        if (string.IsNullOrEmpty(saved?.SuggestedText))
        {
            throw new AiAssistantException(localizationService.Translate(() => LocalizationResources.TextGenerator.CannotSaveTheGeneratedText));
        }

        if (shouldPublish)
        {
            var publishItem = new PublishItem
            {
                Id = saved.Id,
                Text = saved.SuggestedText
            };

            // Only the first result is checked, since one item was sent.
            var contentIssueModel = (await publisherMediator.PublishManyAsync([publishItem], principal, cancellationToken: default)).FirstOrDefault();
            if (contentIssueModel?.Message is not null)
            {
                throw new AiAssistantException(localizationService.Translate(() => LocalizationResources.ContentIssue.CannotPublish) + " " + contentIssueModel.Message);
            }
        }
    }

    /// <summary>
    /// A failure to save the error is only logged, so the caller's own error handling continues
    /// undisturbed.
    /// </summary>
    private async Task SaveErrorMessageAsync(Guid contentIssueId, string errorMessage)
    {
        var fieldValues = new Dictionary<string, object?>
        {
            { nameof(ContentIssue.Message), errorMessage },
            { nameof(ContentIssue.MessageSeverity), (int)ContentIssueMessageSeverity.Error }
        };

        try
        {
            await contentIssueRepository.UpdateByIdAsync(contentIssueId, fieldValues, cancellationToken: default);
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message, ex);
        }
    }

    private Lazy<Task<SuggestTextModel>> CreateSuggestionTask(ContentIssue contentIssue, bool saveSuggestedText, bool shouldPublish, bool isInteractive, AdditionalParameters additionalParameters, string userEmailOrUsername, IPrincipal? principal, CancellationToken cancellationToken)
    {
        // Lazy<T> built from a factory defaults to ExecutionAndPublication, so the request starts
        // once even when several awaiters read Value. The principal may be null on the direct
        // route.
        return new(() => SuggestTextRequestAsync(contentIssue, saveSuggestedText, shouldPublish, isInteractive, additionalParameters, userEmailOrUsername, principal!, cancellationToken));
    }

    private bool IsGeneratedByAi(ContentIssue contentIssue)
    {
        // Only AI-generated (Ai) text with content counts as AI-generated. Translated
        // suggestions do not count, so they are generated again when skipping is enabled.
        return contentIssue.GenerationType is (int)ContentIssueGenerationType.Ai
            && !string.IsNullOrWhiteSpace(contentIssue.SuggestedText);
    }

    /// <summary>
    /// If the content issue is for an alt text and the content already has valid (best practice) alt text, the issue is removed
    /// and resolved without calling the AI. AI-generated suggestions are validated later at publish time so they are not skipped here.
    /// </summary>
    private async Task<bool> TrySkipExistingAltTextAsync(ContentIssue contentIssue)
    {
        if (contentIssue.ContentIssueType != (int)ContentIssueType.AltText)
        {
            return false;
        }

        try
        {
            if (!HasValidCurrentAltText(contentIssue))
            {
                return false;
            }

            await MarkAsExistingAndResolvedAsync(contentIssue);
            return true;
        }
        catch (InvalidOperationException ex)
        {
            // An InvalidOperationException is logged only at debug level and treated as no valid
            // alt text, so generation goes ahead. OperationCanceledException is not caught and
            // propagates.
            Logger.Debug(ex.Message, ex);
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Logger.Warning($"Could not check the current alt text of content issue {contentIssue.Id}; it will be generated.", ex);
            return false;
        }
    }

    private bool HasValidCurrentAltText(ContentIssue contentIssue)
    {
        // Blank alt text is invalid. Alt text is valid only when the validator returns the
        // Resolved type, and a null validation result also counts as invalid.
        var currentAltText = contentIssueContentLoader.GetCurrentText(contentIssue);
        if (string.IsNullOrWhiteSpace(currentAltText))
        {
            return false;
        }

        return altTextIssueValidator.Validate(currentAltText)?.Type == IssueValidationType.Resolved;
    }

    private async Task MarkAsExistingAndResolvedAsync(ContentIssue contentIssue)
    {
        // Manual makes IsGeneratedByAi false for this issue, and the issue page link is
        // marked resolved without any AI call.
        var fieldValues = new Dictionary<string, object?>
        {
            { nameof(ContentIssue.GenerationType), (int)ContentIssueGenerationType.Manual }
        };
        await contentIssueRepository.UpdateByIdAsync(contentIssue.Id, fieldValues, cancellationToken: default);
        await issuePageContentIssueRepository.UpdateByContentIssueId(contentIssue.Id, isResolved: true, cancellationToken: default);
    }

    private AiInstructionType GetAiInstructionType(ContentIssueType contentIssueType)
    {
        if (_aiInstructionTypeMap.TryGetValue(contentIssueType, out var instructionType))
        {
            return instructionType;
        }

        // The message is localized, and in the request path the exception is caught and stored as
        // the issue's error.
        throw new NotSupportedException(localizationService.Translate(() => LocalizationResources.TextGenerator.NotSupportedTextGenerationType));
    }

    private static bool ShouldStopTextGeneration(HttpStatusCode httpStatusCode)
    {
        switch (httpStatusCode)
        {
            case HttpStatusCode.Unauthorized:
            case HttpStatusCode.Forbidden:
                // Expired secret key or missing user requests
            case HttpStatusCode.PaymentRequired:
                return true;

            default:
                // Every other status, including 429 and server errors, lets the loop continue and
                // handle the item through retry or failure counting.
                return false;
        }
    }
}
